/*
 * Builds an in-memory Realm configuration whose database path is a file named by the identifier in
 * a "db" folder under the current working directory, creating that folder when missing.
 */
using System;
using System.IO;
using Realms;

namespace Ralmetra.Mobile.Tests.Utils {
    internal class FakeInMemoryConfiguration : InMemoryConfiguration {
        private const string ConfigurationDirectory = "db";

        public FakeInMemoryConfiguration(string identifier) : base(identifier) {
            if (identifier == null) throw new ArgumentNullException(nameof(identifier));
            string directory = Path.Combine(Directory.GetCurrentDirectory(), ConfigurationDirectory);
            Directory.CreateDirectory(directory);
            DatabasePath = Path.Combine(directory, identifier);
        }
    }
}
