/*
 * Checks PersistenceManager storage. Objects saved through the static SetObject or the instance
 * indexer go either to an application-wide file or to a per-port file in the Settings folder, and
 * they read back through GetObject or the indexer. Every persisted type must round-trip. A missing
 * entry or an object stored with version 2.0 gives null, and a storage file holding a class the
 * program never stores is refused before that class is built. The fixture loads a TestRoot at
 * debug level 1 for each test and disposes it afterwards, and UniqueStringCollection's add and
 * compare rules are checked on their own.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using NorreMex.App.HPTools;
using Xunit;

namespace HPTools.Tests
{
    public class PersistenceTests : IDisposable
    {
        private readonly TestRoot _root = new TestRoot("DebugStdOut", 1);
        private readonly string _settings = TestRoot.DataFolder + "/Settings/";

        public PersistenceTests()
        {
            _root.Load();
        }

        public void Dispose()
        {
            _root.Dispose();
        }

        [Fact]
        public void ObjectsAndIndexersSaveToTheApplicationAndPortFilesAndReadBack()
        {
            // The Settings folder sits under the shared data folder, so it is removed first; both
            // storage files must then come from this test's writes alone.
            if (Directory.Exists(_settings))
            {
                Directory.Delete(_settings, true);
            }
            PersistenceManager.SetObject("name", new PersistedString("kept"));
            // A key given with a port is saved to that port's file, and the dots of the port
            // become underscores in the file name.
            PersistenceManager.SetObject("192.0.2.7", "flag", new PersistedBoolean(true));
            PersistenceManager manager = new PersistenceManager();
            manager["plain"] = "text";
            // The two-argument indexer stores a value under a port as well as a key.
            manager["IP_192.0.2.7", "count"] = 3;

            Assert.True(File.Exists(_settings + _root.AppName + "_Storage.bin"));
            Assert.True(File.Exists(_settings + _root.AppName + "_192_0_2_7_Storage.bin"));
            Assert.Equal("kept", ((PersistedString)PersistenceManager.GetObject("name")).StringValue);
            Assert.True(((PersistedBoolean)PersistenceManager.GetObject("192.0.2.7", "flag")).BooleanValue);
            // Newly made managers read back what the earlier calls saved.
            Assert.Equal("text", new PersistenceManager()["plain"]);
            Assert.Equal(3, new PersistenceManager()["IP_192.0.2.7", "count"]);
            // A key saved application-wide is not found under a port.
            Assert.Null(PersistenceManager.GetObject("192.0.2.7", "name"));
        }

        [Fact]
        public void EveryPersistedTypeComesBackEqualFromAFreshRead()
        {
            PersistedArrayList list = new PersistedArrayList();
            list.Add("one");
            list.Add(2);
            PersistedHashtable table = new PersistedHashtable();
            table["key"] = "value";
            PersistedCultureInfo culture = new PersistedCultureInfo();
            // A fixed culture keeps the round-trip check independent of the machine's culture.
            culture.CurrentCulture = new CultureInfo("fr-FR");
            UniqueStringCollection strings = new UniqueStringCollection();
            strings.Add("b");
            strings.Add("a");
            PersistenceManager.SetObject("list", list);
            PersistenceManager.SetObject("table", table);
            PersistenceManager.SetObject("culture", culture);
            PersistenceManager.SetObject("strings", strings);
            PersistenceManager.SetObject("boolean", new PersistedBoolean(false));

            Assert.Equal(new object[] { "one", 2 }, ((PersistedArrayList)PersistenceManager.GetObject("list")).ToArray());
            Assert.Equal("value", ((PersistedHashtable)PersistenceManager.GetObject("table"))["key"]);
            Assert.Equal("fr-FR", ((PersistedCultureInfo)PersistenceManager.GetObject("culture")).CurrentCulture.Name);
            // IsEqual compares the collections as sets, so the b,a collection matches the restored
            // one.
            Assert.True(strings.IsEqual((UniqueStringCollection)PersistenceManager.GetObject("strings")));
            Assert.False(((PersistedBoolean)PersistenceManager.GetObject("boolean")).BooleanValue);
        }

        [Fact]
        public void StoredVersionOtherThanOneIsRefusedAndAMissingFileGivesNull()
        {
            Assert.Null(PersistenceManager.GetObject("nothing saved yet"));
            PersistedString future = new PersistedString("from a later version");
            // An object stored with version 2.0 is saved, but reading it back gives null and
            // writes an error to the console.
            future.Version = new Version("2.0.0.0");
            PersistenceManager.SetObject("future", future);
            _root.CaptureConsole();
            Assert.Null(PersistenceManager.GetObject("future"));
            Assert.StartsWith("Persistance Error", _root.Output);
        }

        /// <summary>
        /// A class that the program never stores; it notes when a file builds it.
        /// </summary>
        [Serializable]
        public class Foreign : ISerializable
        {
            /// <summary>
            /// Only the deserialization constructor sets this flag, so it shows whether reading the
            /// file built a Foreign.
            /// </summary>
            public static bool Built;

            public Foreign() {}

            protected Foreign(SerializationInfo info, StreamingContext context)
            {
                Built = true;
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context) {}
        }

        [Fact]
        public void AFileNamingAClassThatIsNotStoredIsNotRead()
        {
            // Saving once first makes sure the Settings folder exists before the file is replaced.
            PersistenceManager.SetObject("name", new PersistedString("kept"));
            Hashtable table = new Hashtable();
            table["name"] = new PersistedString("kept");
            table["other"] = new Foreign();
            using (FileStream file = File.Create(_settings + _root.AppName + "_Storage.bin"))
            {
                // The storage file is replaced by a SOAP-written table that holds a saved string
                // next to a Foreign.
                new SoapFormatter().Serialize(file, table);
            }
            Foreign.Built = false;
            // Even the valid entry comes back null and Foreign was never built, so the whole file
            // is refused before its objects are made.
            Assert.Null(PersistenceManager.GetObject("name"));
            Assert.False(Foreign.Built);
        }

        [Fact]
        public void UniqueStringCollectionKeepsOneCopyAndComparesAsSets()
        {
            UniqueStringCollection strings = new UniqueStringCollection();
            // Add returns the string's index. Adding a string that is already present returns its
            // existing index 0 and leaves Count at 2.
            Assert.Equal(0, strings.Add("a"));
            Assert.Equal(1, strings.Add("b"));
            Assert.Equal(0, strings.Add("a"));
            Assert.Equal(2, strings.Count);
            UniqueStringCollection reversed = new UniqueStringCollection();
            reversed.Add("b");
            reversed.Add("a");
            UniqueStringCollection other = new UniqueStringCollection();
            other.Add("a");
            other.Add("c");
            // Order does not matter to IsEqual, but a different member does.
            Assert.True(strings.IsEqual(reversed));
            Assert.False(strings.IsEqual(other));
        }
    }
}
