/*
 * Contract for fetching personalized lists, either for a credentialed request or anonymously by
 * image width; the async interface extends the synchronous one, so implementers provide both
 * forms.
 */
using System.Threading.Tasks;

namespace Ralmetra.Core.Api3.Personalization
{
    public interface IPersonalizedListRetriever
    {
        PersonalizedContent GetPersonalizedContent(PersonalizationRequest request);
        PersonalizedContent GetAnonymousContent(int imageWidth);
    }

    public interface IAsyncPersonalizedListRetriever : IPersonalizedListRetriever
    {
        Task<PersonalizedContent> GetPersonalizedContentAsync(PersonalizationRequest request);
        Task<PersonalizedContent> GetAnonymousContentAsync(int imageWidth);
    }
}
