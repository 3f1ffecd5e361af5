/*
 * Models a push notification and the audience filter it targets, both marked for data-contract and
 * Json.NET serialization. A message is built either with the public constructor, for actions that
 * take no parameter, or with one of three static factories that validate and store the action
 * parameter. Each path runs the private two-argument constructor first, so title and content are
 * always checked. Version, IconUrl and Filter are not set by any of these paths and are left for
 * the caller to assign.
 */
using System;
using System.Runtime.Serialization;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Newtonsoft.Json;

namespace Ralmetra.Core.Comm.Push.Content
{
    /// <summary>
    /// Audience criteria attached to a message; every member is publicly settable and none is
    /// validated here.
    /// </summary>
    [DataContract]
    public sealed class Filter
    {
        [DataMember]
        public PushLocale Country { get; set; }
        [DataMember]
        public PushLocale Language { get; set; }
        [DataMember]
        public UnlimitedState[] TargetUnlimitedGroups { get; set; }
        [DataMember]
        public bool? LoggedIn { get; set; }
    }
    
    [DataContract]
    public sealed class Message
    {
        [DataMember]
        public PushProtocol Version { get; set; }
        [DataMember]
        public string Title { get; private set; }
        [DataMember]
        public string Content { get; private set; }
        [DataMember]
        public string IconUrl { get; set; }
        [DataMember]
        public PushAction ActionType { get; private set; }
        [DataMember]
        public string ActionParam { get; private set; }
        [DataMember]
        public Filter Filter { get; set; }

        //used by serialization
        [JsonConstructor]
        private Message()
        {}

        /// <summary>
        /// Null, empty or whitespace-only text throws ArgumentNullException, even when the value is
        /// not null. Content comes before title here, while the factories take title first.
        /// </summary>
        private Message(string content, string title)
        {
            if(string.IsNullOrWhiteSpace(content))
                throw new ArgumentNullException(nameof(content));
            if(string.IsNullOrWhiteSpace(title))
                throw new ArgumentNullException(nameof(title));

            Content = content;
            Title = title;

        }

        /// <summary>
        /// Rejects the three actions that need ActionParam, so a message built here always has a
        /// null ActionParam.
        /// </summary>
        public Message(string content, string title, PushAction action) : this(content, title)
        {
            if(action == PushAction.OpenUrl || action == PushAction.BookDetails || action == PushAction.OpenInAppUrl)
                throw new ArgumentOutOfRangeException(nameof(action), action, "this action requires additional param, use static method to create instance");
            
            ActionType = action;
        }

        public static Message OpenUrl(string title, string content, string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentNullException(nameof(url));

            // UriKind.Absolute makes a string without a scheme, such as "books/5", fail.
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) == false)
                throw new ArgumentException("not a valid uri", nameof(url));

            return new Message(content, title)
            {
                ActionType = PushAction.OpenUrl,
                ActionParam = url
            };
        }

        public static Message ShowBookDetails(string title, string content, long bookId)
        {
            // Zero and negative ids throw; for bookId 42 the stored ActionParam is the string
            // "42".
            if(bookId <= 0L)
                throw new ArgumentOutOfRangeException(nameof(bookId), bookId,"must be positive");

            return new Message(content, title)
            {
                ActionType = PushAction.BookDetails,
                ActionParam = bookId.ToString()
            };
        }

        public static Message OpenInAppUrl(string title, string content, string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentNullException(nameof(url));

            if (Uri.TryCreate(url, UriKind.Relative, out var uri) == false)
                throw new ArgumentException("not a valid uri", nameof(url));

            return new Message(content, title)
            {
                ActionType = PushAction.OpenInAppUrl,
                ActionParam = url
            };
        }
    }

}
