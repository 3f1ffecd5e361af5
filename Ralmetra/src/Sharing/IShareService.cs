/*
 * Checks whether WhatsApp, Instagram and Facebook stories and messaging are available, and shares
 * text or story images to them. PrepareStory returns an observable optional string, so its value
 * may be absent. The story share methods take an image URI string and a share URL.
 */
using Optional;

namespace Ralmetra.Sharing
{
    public interface IShareService
    {
        bool CanShareToWhatsApp();
        bool CanShareToInstagramStories();
        bool CanShareToFacebookStories();
        bool CanSendMessage();

        IObservable<Option<string>> PrepareStory(ShareRequest request);
        void ShareToWhatsApp(string shareText);
        void ShareInstagramStory(string storyImageUri, string shareUrl);
        void ShareFacebookStory(string storyImageUri, string shareUrl);
        void SendMessage(string shareText);
        void ShareMessage(string message);
    }
}
