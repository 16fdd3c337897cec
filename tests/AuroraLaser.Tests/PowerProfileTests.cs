/*
 * Tests the LaserDevice power-profile methods, which read and write PowerProfileTest.json in the
 * current directory. A list holds profiles, and each profile holds its step parameters. Lists and
 * steps are added, copied and deleted by index. The test switches into a temporary directory for
 * its lifetime and switches back in Dispose.
 */
using System;
using System.IO;
using AuroraLaser;
using Newtonsoft.Json;
using Xunit;

namespace AuroraLaser.Tests
{
    /// <summary>The profile file lives in the working directory, so these run alone.</summary>
    [CollectionDefinition(nameof(WorkingDirectory), DisableParallelization = true)]
    public class WorkingDirectory { }

    [Collection(nameof(WorkingDirectory))]
    public class PowerProfileTests : IDisposable
    {
        private readonly string _previous = Directory.GetCurrentDirectory();
        private readonly string _dir = Directory.CreateTempSubdirectory("profiles").FullName;

        /// <summary>
        /// The profile file path is relative, so changing the current directory puts the file in
        /// the temp folder.
        /// </summary>
        public PowerProfileTests() => Directory.SetCurrentDirectory(_dir);

        public void Dispose()
        {
            // Restored before the delete, so the process is no longer sitting in the folder being
            // removed.
            Directory.SetCurrentDirectory(_previous);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Because this method is named File, the class writes System.IO.File out in full.
        /// </summary>
        private static TopRootObject File() => JsonConvert.DeserializeObject<TopRootObject>(System.IO.File.ReadAllText("PowerProfileTest.json"));

        [Fact]
        public void ListsAndStepsAreAddedCopiedAndDeletedInTheFile()
        {
            var laser = new LaserDevice("Laser1", null);

            laser.AddPowerProfile();
            laser.AddPowerProfileParam(0);
            var root = File();
            // Editing the file directly checks that the next calls read the file rather than
            // something LaserDevice kept in memory.
            root.PowerProfilesLists[0].PowerProfiles[1].PowerProfileParams[0].Time = 25;
            System.IO.File.WriteAllText("PowerProfileTest.json", JsonConvert.SerializeObject(root));

            // List 0 then holds three profiles, and copying list 0 adds a second list whose first
            // steps have times 1, 25 and 25.
            laser.CopyProfileParam(0, 1);
            laser.CopyPowerProfile(0);
            root = laser.LoadPowerProfile();
            Assert.Equal(2, root.PowerProfilesLists.Count);
            Assert.Equal(new[] { 1.0, 25, 25 }, root.PowerProfilesLists[1].PowerProfiles.ConvertAll(p => p.PowerProfileParams[0].Time));

            // Removing profile 0 of list 1 and then list 0 leaves one list, with times 25 and 25.
            laser.DeleteProfileParam(1, 0);
            laser.DeleteProfiles(0);
            root = File();
            Assert.Single(root.PowerProfilesLists);
            Assert.Equal(new[] { 25.0, 25 }, root.PowerProfilesLists[0].PowerProfiles.ConvertAll(p => p.PowerProfileParams[0].Time));

            // an index past the end is logged and leaves the file as it was
            laser.DeleteProfiles(5);
            Assert.Single(File().PowerProfilesLists);
        }
    }
}
