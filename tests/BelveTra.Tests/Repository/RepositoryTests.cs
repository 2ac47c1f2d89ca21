/*
 * Exercises the XML repository layer with a small TestConfig item. The tests cover file
 * repositories that load, save and delete one file, a default factory used when the file is
 * missing, and a partial reader that rewrites one element inside a larger document. They also
 * cover a directory repository with one file per name, the default-configuration picker for a
 * folder, an option-returning variant, and CurrentRepository's identity. Each test instance gets
 * its own temporary folder, removed in Dispose, so files do not carry over between tests.
 */
using System;
using System.IO;
using System.Linq;
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Configuration.Interfaces;
using BelveTra.Repository.Data.Factory.Implemantations;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Repository.Data.Xml.Implemantations;
using BelveTra.Repository.Repositories;
using BelveTra.Repository.Repositories.Implementations;
using Xunit;

namespace BelveTra.Tests.Repository
{
    /// <summary>
    /// A minimal configuration item. Persist always returns false, so nothing here saves through
    /// the item itself.
    /// </summary>
    public class TestConfig : IXmlConfiguration, IXmlConfigurationWithPersistance<TestConfig>
    {
        public string ConfigurationName { get; set; }
        public string GUID { get; set; }
        public bool IsPedefinedConfig { get; set; }
        public int Value { get; set; }
        public bool Persist(string name = "") => false;
    }

    public class RepositoryTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance. It is not created here, so a repository or the test
        /// must create it before writing.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bt009_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The check is needed because tests that never write leave no folder behind.
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        private class DefaultFactory : IFactory<TestConfig>
        {
            /// <summary>
            /// Value 7 marks an item that came from this factory rather than from a file.
            /// </summary>
            public TestConfig Construct() => new TestConfig { ConfigurationName = "default", Value = 7 };
        }

        private class FolderRepository : GenericRepository<TestConfig>
        {
            private readonly string _path;
            /// <summary>
            /// The base is built with false and Init runs only after _path is set, because GetPath
            /// reads _path and returns null before this assignment.
            /// </summary>
            public FolderRepository(string path) : base(false) { _path = path; Init(); }
            public override string GetPath() => _path;
        }

        [Fact]
        public void FileRepositoryRoundTripsAnItemAndDeletesItsFile()
        {
            // The sub folder does not exist yet, so Save must create the missing directories to
            // return true.
            var path = Path.Combine(_dir, "sub", "config.xml");
            var repository = new XmlRepositoryFullReaderFactory<TestConfig>().Construct(path);

            // With no file and no factory, Load gives null.
            Assert.Null(repository.Load());
            Assert.True(repository.Save(new TestConfig { ConfigurationName = "a", Value = 3 }));
            Assert.Equal(3, repository.Load().Value);
            Assert.True(repository.Delete());
            Assert.False(File.Exists(path));
            // A second Delete, with nothing left to remove, returns false.
            Assert.False(repository.Delete());
        }

        [Fact]
        public void MissingFileGivesTheDefaultWhichIsSavedOnlyOutsideReadMode()
        {
            var path = Path.Combine(_dir, "config.xml");
            // In Read mode the factory default is returned but not written to disk.
            var readOnly = new XmlFileRepository<TestConfig>(path, new XmlFullReader<TestConfig>(path), new DefaultFactory()) { Mode = RepositoryMode.Read };
            Assert.Equal(7, readOnly.Load().Value);
            Assert.False(File.Exists(path));

            // The function is applied to loaded items. The first Load returns the default 7
            // unchanged and saves it. The second reads 7 from the file and the function turns it
            // into 8.
            var full = new XmlFileRepository<TestConfig>(path, new XmlFullReader<TestConfig>(path), new DefaultFactory(), c => { c.Value++; return c; }, null);
            Assert.Equal(7, full.Load().Value);
            Assert.Equal(8, full.Load().Value);
        }

        [Fact]
        public void PartialReaderReplacesOnlyItsElement()
        {
            Directory.CreateDirectory(_dir);
            var path = Path.Combine(_dir, "all.xml");
            // A hand-written document with a sibling element, so the test can see that the partial
            // write keeps content outside TestConfig.
            File.WriteAllText(path, "<?xml version=\"1.0\"?><Root><Other>keep</Other><TestConfig><Value>1</Value></TestConfig></Root>");
            var reader = new XmlPartialReader<TestConfig>(path, "TestConfig");

            Assert.Equal(1, reader.DeserializeItem().Value);
            Assert.True(reader.SerializeItem(new TestConfig { Value = 5 }));
            Assert.Equal(5, reader.DeserializeItem().Value);
            Assert.Contains("<Other>keep</Other>", File.ReadAllText(path));
            // A single file in the folder shows the write happened in place with no extra file
            // left behind.
            Assert.Single(Directory.GetFiles(_dir));
        }

        [Fact]
        public void DirectoryRepositoryKeepsOneFilePerName()
        {
            var repository = new XmlDirectoryRepository<TestConfig>(_dir, new XmlFullReaderFactory<TestConfig>(), new DefaultFactory());
            // Save returns the path of the written file, which is named after the key.
            Assert.EndsWith("a.xml", repository.Save("a", new TestConfig { ConfigurationName = "a", Value = 1 }));
            Assert.Equal(1, repository.Load("a").Value);
            // An unknown name gives the factory default 7. GetAll then lists two items, so that
            // default was saved under b.
            Assert.Equal(7, repository.Load("b").Value);
            Assert.Equal(new[] { 1, 7 }, repository.GetAll().Select(c => c.Value).OrderBy(v => v));
            Assert.True(repository.Delete("a"));
            Assert.Single(repository.GetAll());
        }

        [Fact]
        public void FolderOfConfigurationsPicksTheNamedDefault()
        {
            var files = new XmlDirectoryRepository<TestConfig>(_dir, new XmlFullReaderFactory<TestConfig>());
            files.Save("first", new TestConfig { ConfigurationName = "first" });
            files.Save("second", new TestConfig { ConfigurationName = "second" });

            // No default name is stored yet, and the configuration named first is chosen.
            Assert.Equal("first", new ConfigurationFilesRepositorySimple<TestConfig>(_dir).GetDefaultConfig().Item.ConfigurationName);

            var defaultName = DefaultConfigurationNameProvider.GetDefaultConfigInfo(_dir);
            defaultName.ConfigurationName = "second";
            // Persist writes the default name to a file in the same folder, named by
            // DefaultConfigurationNameProvider.FileName.
            defaultName.Persist();
            Assert.True(File.Exists(Path.Combine(_dir, DefaultConfigurationNameProvider.FileName)));

            var simple = new ConfigurationFilesRepositorySimple<TestConfig>(_dir);
            // Only two configurations are counted, so the default-name file in the folder is not
            // read as a configuration.
            Assert.Equal(2, simple.Configurations.Count());
            Assert.Equal("second", simple.GetDefaultConfig().Item.ConfigurationName);
            var generic = new FolderRepository(_dir);
            // The generic repository over the same folder also honours the stored default, and an
            // unknown name gives null.
            Assert.Equal("second", generic.GetDefaultConfigItem().ConfigurationName);
            Assert.Null(generic.GetConfiguration("none"));
        }

        [Fact]
        public void MaybeRepositoryGivesNoneForMissingFileAndDeletesWhatItSaved()
        {
            var path = Path.Combine(_dir, "maybe.xml");
            var repository = new XmlFileRepositoryWithMaybe<TestConfig>(path, new XmlFullReaderWithMaybe<TestConfig>(path));

            // Asking by name for a missing file yields an empty option rather than null or an
            // exception.
            Assert.False(repository.Get("maybe").HasValue);
            repository.Save(new TestConfig { Value = 4 });
            // Get with no name yields the single saved item.
            Assert.Equal(4, repository.Get().Single().Value);
            // Delete with null still removes the file that Save wrote.
            repository.Delete(null);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void CurrentRepositoryNameAndGuidAreTheConfigurationOnes()
        {
            var current = new CurrentRepository { ConfigurationName = "c", GUID = "1" };
            Assert.Equal("1", ((IConfiguration)current).GUID);
            // Instances with different GUIDs do not compare equal.
            Assert.NotEqual(current, new CurrentRepository { GUID = "2" });
        }
    }
}
