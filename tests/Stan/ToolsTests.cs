/*
 * Exercises the Stan.Tools helpers: a capped thumbnail index kept in a temporary database file,
 * XML and data-contract serializers that write a file and read it back, and a singleton base
 * class. Each file-based test makes its own file and deletes it at the end.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using global::Stan;
using global::Stan.Tools;
using Xunit;

namespace Tests.Stan
{
    public class ToolsTests
    {
        [Fact]
        public void ThumbnailIndexKeepsTheNewestPagesAndNumbersRows()
        {
            // A fresh Guid in the name keeps repeated or parallel runs from opening an existing
            // index.
            string file = Path.Combine(Path.GetTempPath(), "thumbs-" + Guid.NewGuid() + ".db");
            var index = new SQLLite(file, "thumbs", 3);
            for (int i = 1; i <= 6; i++)
                Assert.True(index.Insert(new shDBRecord { path = "p" + i, name = "n" + i, date = 1000 + i }));

            // A refused insert (a date already there) keeps the oldest row it would have pushed out.
            Assert.ThrowsAny<Exception>(() => index.Insert(new shDBRecord { path = "p7", name = "n7", date = 1006 }));
            // Past the cap the oldest row goes at each insert, so 4 rows stay: dates 1003..1006.
            Assert.Equal(4, index.GetAmRecords());
            // With dates 1003..1006 left, GetRecords(1, 3) gives two rows newest first, 1005 then
            // 1004. num_auto keeps the number given at insert, so the fifth row is 5.
            var page = index.GetRecords(1, 3);
            Assert.Equal(new long[] { 1005, 1004 }, new[] { page[0].date, page[1].date });
            Assert.Equal("n5", page[0].name);
            Assert.Equal(5, page[0].num_auto);
            // The range starts past the four stored rows, so null comes back rather than an empty
            // array.
            Assert.Null(index.GetRecords(4, 6));

            // Position 0 is the oldest surviving row. Its iNum and num_auto stay 3 after rows 1
            // and 2 were dropped, so rows are not renumbered.
            shDBRecord oldest = index.GetRecord(0);
            Assert.Equal("p3", oldest.path);
            Assert.Equal(3, oldest.iNum);
            Assert.Equal(3, oldest.num_auto);
            Assert.Null(index.GetRecord(4));
            // Closed before the delete so the index no longer holds the file.
            index.Close();
            File.Delete(file);
        }

        public class Sample
        {
            public string Name;
            public int Count;
        }

        [Fact]
        public void XmlSerializerSavesLoadsAndPrints()
        {
            string file = Path.GetTempFileName();
            XMLSerializer<Sample>.Save(file, new Sample { Name = "cam", Count = 3 });
            Sample back = XMLSerializer<Sample>.Load(file);
            Assert.Equal("cam", back.Name);
            Assert.Equal(3, back.Count);
            Assert.Contains("<Count>3</Count>", XMLSerializer<Sample>.ToXml(back));
            File.Delete(file);
        }

        [DataContract]
        public class Contract
        {
            /// <summary>
            /// The Cyrillic text checks that non-ASCII characters survive the round trip through
            /// the file.
            /// </summary>
            [DataMember] public string Text;
        }

        [Fact]
        public void ObjectSerializationRoundTrips()
        {
            string file = Path.GetTempFileName();
            var ser = new ObjectSerialization<Contract>(file);
            ser.Serialize(new Contract { Text = "кадр" });
            Assert.Equal("кадр", ((Contract)ser.Deserialize()).Text);
            File.Delete(file);
        }

        public class Single : Singleton<Single>
        {
            /// <summary>
            /// The only constructor is private, yet the test expects Instance to exist and to be
            /// the same object each time.
            /// </summary>
            private Single() { }
        }

        [Fact]
        public void SingletonGivesOneInstance()
        {
            Assert.NotNull(Single.Instance);
            Assert.Same(Single.Instance, Single.Instance);
        }
    }
}
