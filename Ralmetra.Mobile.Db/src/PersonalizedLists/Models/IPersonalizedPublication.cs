/*
 * Read-only view of one publication inside a personalized list, with a reference back to its
 * parent list and catalogue data such as title, author, cover and the ebook and audiobook flags.
 */
using System;
using System.ComponentModel;

namespace Ralmetra.Mobile.Db.PersonalizedLists.Models
{
    public interface IPersonalizedPublication : INotifyPropertyChanged
    {
        Guid LocalId { get; }
        IPersonalizedPublicationList PersonalizedPublicationList { get; }
        long RemoteId { get; }
        string CatalogueUrl { get; }
        string Title { get; }
        string Author { get; }
        string CoverUrl { get; }
        bool IsEbook { get; }
        bool IsAudiobook { get; }
    }
}
