/*
 * Keeps a list of profiles that can be looked up by name, filled from files in a data folder, and
 * sorted by name. The first instance constructed is stored in the static Instance. LoadAll creates
 * and loads one profile per file, adds it only when no profile of that name is present, then sorts
 * the list.
 */
using System.Collections.Generic;

namespace Geometry {
    [System.Reflection.DefaultMember("Item")]
    public partial class ProfileList : List<Profile> {
        private string folder;

        public static ProfileList Instance;

        /// <summary>
        /// Returns the first match in list order, or null when none matches.
        /// </summary>
        public Profile FindByName(string name) {
            foreach (var profile in this) {
                if (ArcSegment.StringsEqual(profile.Name, name, 474, 424)) {
                    return profile;
                }
            }

            return null;
        }

        public void SetOrAdd(string name, Profile profile) {
            var index = 0;

            // Stops at the first index whose name matches; when nothing matches, index ends equal
            // to Count.
            for (; (index < Count) && (!ArcSegment.StringsEqual(this[index].Name, name, 859, 809));) {
                index++;
            }

            // A match is replaced at the same index, otherwise the profile is appended, so this
            // method never adds a second entry under an existing name.
            if (index < Count) {
                this[index] = profile;
            } else {
                Add(profile);
            }
        }

        public ProfileList() {
            this.folder = SyntaxColorizer.ConcatStrings(AppInfo.GetDataFolder(), StringDecoder.DecodeString4(1467998729), 811, 819);

            // Later instances leave Instance pointing at the first one.
            if (Instance == null) {
                Instance = this;
            }
        }

        public void LoadAll() {
            AppInfo.BeginWait(false);

            string folderPath = SyntaxColorizer.ConcatStrings(AppInfo.GetDataFolder(), StringDecoder.DecryptString2(687115540), 968, 976);
            List<string> files = FileHelper.GetFiles(folderPath, StringDecoder.DecryptString(1890623651));

            foreach (var file in files) {
                var profile = new Profile();

                profile.LoadFile(file);

                // A file that fails to load still yields a profile, named by default unless a name
                // line was read before the failure.
                if (this.FindByName(profile.Name) == null) {
                    Add(profile);
                }
            }

            AppInfo.EndWait(false);
            // Sorting after all the adds puts the list in name order, since Add only appends.
            this.SortProfiles();
        }

        public void Refresh() {
        }

        /// <summary>
        /// Orders the profiles by name.
        /// </summary>
        public void SortProfiles() {
            // The comparison is ordinal, so case matters: "B" sorts before "a".
            this.Sort((first, second) => string.Compare(first.Name, second.Name, System.StringComparison.Ordinal));
        }
    }
}
