/*
 * Returns the text of the release notes file embedded in this assembly.
 */
using Gallenex.Mobile.Core.Services;
using System;
using System.IO;
using System.Linq;

namespace Gallenex.Mobile.Inspections.Services
{
    public sealed class ReleaseNotes : CoreReleaseNotes
    {
        public override string GetReleaseNotes()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resourceName = "release_notes.txt";

            // Manifest names carry a namespace prefix, so the match is on the ending and ignores
            // case. Single throws when no name matches or when more than one does.
            var fullResourceName = assembly.GetManifestResourceNames()
                .Single(x => x.EndsWith(resourceName, StringComparison.CurrentCultureIgnoreCase));

            using (Stream stream = assembly.GetManifestResourceStream(fullResourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
