/*
 * Tests Scanner's file walk and the FileEntity model. Every file gets its size, its SHA-256 and a
 * list of parts of FilePartEntity.PartSize bytes, keyed by its path relative to the root with
 * forward slashes. Other cases cover error entities for unreadable files, the variants that key
 * paths from a parent folder, and how confirm reports compare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Xunit;

namespace Uploader.Tests
{
    public class ScannerTests
    {
        static string Sha(byte[] data)
        {
            // Lowercase hex without dashes, the form the comparisons below expect.
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }

        static byte[] Bytes(int length, int seed)
        {
            var data = new byte[length];
            // A seeded Random gives the same bytes on every run.
            new Random(seed).NextBytes(data);
            return data;
        }

        [Fact]
        public void FindAllFilesHashesEveryFileAndItsTenMiBParts()
        {
            string dir = Services.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            // PartSize plus 100 bytes gives two parts, the second only 100 bytes long. small is
            // written to two files.
            byte[] big = Bytes((int)FilePartEntity.PartSize + 100, 1), small = Bytes(10, 2);
            File.WriteAllBytes(Path.Combine(dir, "big.bin"), big);
            File.WriteAllBytes(Path.Combine(dir, "sub", "small.bin"), small);
            File.WriteAllBytes(Path.Combine(dir, "sub", "copy.bin"), small);
            File.WriteAllBytes(Path.Combine(dir, "empty.bin"), new byte[0]);

            var files = Scanner.FindAllFiles(dir, out int errors);

            Assert.Equal(0, errors);
            Assert.Equal(new[] { "big.bin", "empty.bin", "sub/copy.bin", "sub/small.bin" }, files.Keys.OrderBy(k => k, StringComparer.Ordinal));
            var entity = files["big.bin"];
            Assert.Equal(big.Length, entity.size);
            Assert.Equal(Sha(big), entity.sha256);
            // Parts start at multiples of PartSize, here 0 and PartSize.
            Assert.Equal(new long[] { 0, FilePartEntity.PartSize }, entity.parts.Select(p => p.offset));
            Assert.Equal(Sha(big.Skip((int)FilePartEntity.PartSize).ToArray()), entity.parts[1].sha256);
            // GetData reads the part's bytes back from the file.
            Assert.Equal(big.Skip((int)FilePartEntity.PartSize), entity.parts[1].GetData());
            Assert.Equal(Sha(small), files["sub/small.bin"].sha256);
            Assert.Equal(Sha(small), Assert.Single(files["sub/small.bin"].parts).sha256);
            // An empty file has no parts and an empty report.
            Assert.True(files["empty.bin"].Report().IsEmpty());
            Assert.Empty(files["empty.bin"].parts);

            // Unique segments are counted by SHA: two parts of big, plus one part shared by small
            // and copy, gives 3. The empty file adds none.
            Assert.Equal(3, Utils.UniqShaSegments(files).Count);
        }

        [Fact]
        public void AnUnreadableFileBecomesAnErrorEntity()
        {
            string dir = Services.TempDir();
            File.WriteAllText(Path.Combine(dir, "ok.txt"), "ok");
            // A link to nothing is listed but cannot be opened.
            System.Diagnostics.Process.Start("ln", "-s missing " + Path.Combine(dir, "gone.txt")).WaitForExit();

            var files = Scanner.FindAllFiles(dir, out int errors);

            // The broken link counts as one error and becomes an entity with null parts and size
            // 0, while readable files keep their parts.
            Assert.Equal(1, errors);
            Assert.Null(files["gone.txt"].parts);
            Assert.Equal(0, files["gone.txt"].size);
            Assert.NotNull(files["ok.txt"].parts);
        }

        [Fact]
        public void RelativeFormsKeyFilesFromTheParentFolder()
        {
            string parent = Services.TempDir();
            Directory.CreateDirectory(Path.Combine(parent, "Data", "deep"));
            File.WriteAllText(Path.Combine(parent, "Data", "deep", "a.txt"), "a");
            File.WriteAllText(Path.Combine(parent, "top.txt"), "top");

            // With a subfolder given, the walk starts there but keys stay relative to the parent,
            // so Data/deep/a.txt is listed and top.txt is not.
            Assert.Equal(new[] { "Data/deep/a.txt" }, Scanner.FindAllFiles(parent, "Data", out int errors).Keys);
            // Only the listed paths are scanned, keyed relative to the parent.
            Assert.Equal(new[] { "top.txt" }, Scanner.FindAllFilesFromArray(parent, new[] { Path.Combine(parent, "top.txt") }, out errors).Keys);

            var dict = new Dictionary<string, FileEntity>();
            // Starting at 5 shows that the Append methods add to the count instead of resetting
            // it, and that missing names add nothing.
            errors = 5;
            Scanner.AppendFileIfExists(parent, "top.txt", dict, ref errors);
            Scanner.AppendFileIfExists(parent, "missing.txt", dict, ref errors);
            Scanner.AppendFolderIfExists(parent, "Data", dict, ref errors);
            Scanner.AppendFolderIfExists(parent, "Nothing", dict, ref errors);
            Assert.Equal(new[] { "Data/deep/a.txt", "top.txt" }, dict.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(5, errors);
        }

        [Fact]
        public void ConfirmReportsCompareAssignedSegmentsNotTheirIds()
        {
            // A nonzero segment id means the segment is assigned, so this report has its first
            // segment assigned and its second not.
            var report = new FileEntityConfirmReport { sha256 = "s", segments = new long[] { 4, 0 } };

            // Equal sha values with the same pattern of assigned segments count as the same state
            // even when the ids differ. The pair 9, 1 differs because its second segment is
            // assigned.
            Assert.True(report.SameStateIgnoreShaValues(new FileEntityConfirmReport { sha256 = "s", segments = new long[] { 9, 0 } }));
            Assert.False(report.SameStateIgnoreShaValues(new FileEntityConfirmReport { sha256 = "s", segments = new long[] { 9, 1 } }));
            Assert.False(report.SameStateIgnoreShaValues(new FileEntityConfirmReport { sha256 = "t", segments = new long[] { 4, 0 } }));
            Assert.False(report.SameStateIgnoreShaValues(new FileEntityConfirmReport { sha256 = "s", segments = new long[] { 4 } }));
            // Comparing with an object that is not a report gives false.
            Assert.False(report.SameStateIgnoreShaValues("s"));
            Assert.False(report.IsEmpty());

            var entity = new FileEntity { sha256 = "s", parts = new[] { new FilePartEntity { segmentId = 4 }, new FilePartEntity() } };
            // Report copies sha256 and each part's segmentId, and a new part gives 0.
            Assert.True(report.SameStateIgnoreShaValues(entity.Report()));
        }
    }
}
