// Stand-in for the Google.GData.Client namespace of Google's GData .NET client library: only the
// members that GCalenderSync calls, written from its callers.
using System;
using System.Collections.Generic;

namespace Google.GData.Client
{
    /// <summary>
    /// Marks an element that can stand in an entry's ExtensionElements.
    /// </summary>
    public interface IExtensionElementFactory
    {
    }

    /// <summary>
    /// Base of the extension elements; Copy lets the server hand out entries that share nothing
    /// with what it stores.
    /// </summary>
    public abstract class ExtensionElement : IExtensionElementFactory
    {
        internal virtual ExtensionElement Copy()
        {
            return (ExtensionElement)MemberwiseClone();
        }
    }

    public class AtomTextConstruct
    {
        public string Text { get; set; }
    }

    public class AtomContent
    {
        public string Content { get; set; }
    }

    public class AtomId
    {
        public AtomId(string absoluteUri)
        {
            AbsoluteUri = absoluteUri;
        }

        public string AbsoluteUri { get; private set; }
    }

    public class GDataCredentials
    {
        public GDataCredentials(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; private set; }

        internal string Password { get; private set; }
    }

    public class AtomEntry
    {
        public AtomTextConstruct Title { get; set; } = new AtomTextConstruct();
        public AtomTextConstruct Summary { get; set; } = new AtomTextConstruct();
        public AtomContent Content { get; set; } = new AtomContent();
        public AtomId Id { get; set; }
        public DateTime Published { get; set; }
        public DateTime Updated { get; set; }
        public List<IExtensionElementFactory> ExtensionElements { get; private set; } = new List<IExtensionElementFactory>();

        /// <summary>
        /// A copy whose texts and elements are its own.
        /// </summary>
        internal virtual AtomEntry Copy()
        {
            AtomEntry copy = (AtomEntry)MemberwiseClone();
            copy.Title = new AtomTextConstruct { Text = Title.Text };
            copy.Summary = new AtomTextConstruct { Text = Summary.Text };
            copy.Content = new AtomContent { Content = Content.Content };
            copy.ExtensionElements = new List<IExtensionElementFactory>();
            foreach (IExtensionElementFactory element in ExtensionElements)
            {
                ExtensionElement known = element as ExtensionElement;
                copy.ExtensionElements.Add(known != null ? known.Copy() : element);
            }
            return copy;
        }
    }

    public class AtomFeed
    {
        public List<AtomEntry> Entries { get; private set; } = new List<AtomEntry>();
    }

    public class FeedQuery
    {
        public Uri Uri { get; set; }
        public string ExtraParameters { get; set; }
    }
}
