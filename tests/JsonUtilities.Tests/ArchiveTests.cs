using System;
using System.IO;
using JsonUtilities;
using Xunit;

namespace JsonUtilities.Tests
{
    public class ArchiveTests
    {
        [Fact]
        public void ArchivePagesBackAndForthThroughWrittenPayloads()
        {
            // As the IoT and Protobuf plug-ins do: one archiver, one line per message, paging by byte index.
            var archiver = new JsonArchiver("Test Archive " + Guid.NewGuid().ToString("N"));
            try
            {
                Assert.True(File.Exists(archiver.ArchiveFilePath));
                Assert.Equal("Protobuf History Archive", Path.GetFileName(Path.GetDirectoryName(archiver.ArchiveFilePath)));
                Assert.StartsWith("Index, Encoded, Timestamp, Topic, JsonString", File.ReadAllText(archiver.ArchiveFilePath));

                var time = new DateTime(2024, 5, 6, 7, 8, 9);
                long last = 0;
                for (ulong i = 1; i <= 4; i++)
                    last = archiver.WriteToArchive(i, i % 2 == 0, time.AddSeconds(i), "spBv1.0/plant/DDATA/node" + i, "{\"metrics\":[{\"name\":\"t\",\"value\":" + i + "}]}");
                Assert.Equal(new FileInfo(archiver.ArchiveFilePath).Length, last);

                var third = archiver.GetPreviousPayloadByIndexCount(JsonArchiver.EncodeCase.Both, last, "spBv1.0");
                Assert.Equal(3UL, third.MessageCount);
                Assert.Equal("{\"metrics\":[{\"name\":\"t\",\"value\":3}]}", third.RawJson);
                var second = archiver.GetPreviousPayloadByIndexCount(JsonArchiver.EncodeCase.Both, third.ByteFileIndex, "spBv1.0");
                Assert.Equal(2UL, second.MessageCount);
                Assert.True(second.Encoded);
                Assert.Equal(time.AddSeconds(2), second.Timestamp);

                var forward = archiver.GetNextPayloadByIndexCount(JsonArchiver.EncodeCase.Both, second.ByteFileIndex, "spBv1.0");
                Assert.Equal(3UL, forward.MessageCount);
                forward = archiver.GetNextPayloadByIndexCount(JsonArchiver.EncodeCase.Both, forward.ByteFileIndex, "spBv1.0");
                Assert.Equal(4UL, forward.MessageCount);
                var end = archiver.GetNextPayloadByIndexCount(JsonArchiver.EncodeCase.Both, forward.ByteFileIndex, "spBv1.0");
                Assert.Null(end.TargetTopic);

                var first = archiver.GetNextPayloadByIndexCount(JsonArchiver.EncodeCase.Both, 0, "spBv1.0");
                Assert.Equal(1UL, first.MessageCount);
                Assert.Null(archiver.GetPreviousPayloadByIndexCount(JsonArchiver.EncodeCase.Both, first.ByteFileIndex, "spBv1.0"));
                Assert.Equal("spBv1.0/plant/DDATA/node4", JsonArchiver.GetPayloadViewContainerByMessageCount(archiver.ArchiveFilePath, 4).TargetTopic);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(archiver.ArchiveFilePath)), true);
            }
        }

        [Fact]
        public void PagingSkipsPayloadsOfTheOtherEncodingAndTopic()
        {
            var archiver = new JsonArchiver("Test Archive " + Guid.NewGuid().ToString("N"));
            try
            {
                var time = new DateTime(2024, 5, 6, 7, 8, 9);
                archiver.WriteToArchive(1, true, time, "plant/line1", "{\"a\":1}");
                archiver.WriteToArchive(2, false, time, "plant/line2", "{\"a\":2}");
                archiver.WriteToArchive(3, false, time, "plant/line1", "{\"a\":3}");
                long last = archiver.WriteToArchive(4, true, time, "plant/line2", "{\"a\":4}");

                Assert.Equal(1UL, archiver.GetPreviousPayloadByIndexCount(JsonArchiver.EncodeCase.Encoded, last, "line1").MessageCount);
                Assert.Equal(2UL, archiver.GetPreviousPayloadByIndexCount(JsonArchiver.EncodeCase.Decoded, last, "line2").MessageCount);
                Assert.Equal(3UL, archiver.GetNextPayloadByIndexCount(JsonArchiver.EncodeCase.Decoded, 0, "line1").MessageCount);
                Assert.Equal(4UL, JsonArchiver.GetLastPayloadFromFile(archiver.ArchiveFilePath, JsonArchiver.EncodeCase.Encoded, "plant").MessageCount);
                Assert.Equal(3, JsonArchiver.ReadPayloadFile(archiver.ArchiveFilePath).FindAll(v => v.TargetTopic.StartsWith("plant/")).Count - 1);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(archiver.ArchiveFilePath)), true);
            }
        }

        [Fact]
        public void PagingPastTheLastPayloadEndsAtTheEndOfAFileWithNonAsciiText()
        {
            // Payloads carry units such as "°C", two bytes in UTF-8.
            var archiver = new JsonArchiver("Test Archive " + Guid.NewGuid().ToString("N"));
            try
            {
                var time = new DateTime(2024, 5, 6, 7, 8, 9);
                archiver.WriteToArchive(1, false, time, "plant/line1", "{\"unit\":\"°C\",\"value\":21}");
                long last = archiver.WriteToArchive(2, false, time, "plant/line2", "{\"unit\":\"°C\",\"value\":22}");

                var first = archiver.GetNextPayloadByIndexCount(JsonArchiver.EncodeCase.Both, 0, "line1");
                Assert.Equal(1UL, first.MessageCount);
                var paging = System.Threading.Tasks.Task.Run(() => archiver.GetNextPayloadByIndexCount(JsonArchiver.EncodeCase.Both, first.ByteFileIndex, "line1"));
                Assert.True(paging.Wait(10000), "paging forward past the last payload of the topic did not end");
                Assert.Null(paging.Result.TargetTopic);
                Assert.Equal(last, paging.Result.ByteFileIndex);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(archiver.ArchiveFilePath)), true);
            }
        }
    }
}
