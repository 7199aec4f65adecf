/*
 * Tests the program from two sides: one test starts the built executable under mono and reads its
 * console, and the others call Program.getData and Program.attachFiles directly on records that
 * Portal queues. The attachment tests write files into folders under /tmp, then check what
 * attachFiles stored in the attachments table, or that it stored nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace MelraBex.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void A_pass_of_the_started_program_finds_the_queued_record_and_refuses_one_it_cannot_post()
        {
            // Neither record has attachment names; the expected output refuses both with the same
            // reason.
            string cafid = Portal.Queue("UnlistedMethod", "test_json");
            string noMethod = Portal.Queue(null, "test_json");
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MelraBex.exe");
            var output = new StringBuilder();
            // Output is read until the line starting with "Total execution time" or the end of the
            // stream, and the finally block kills the process, so it never outlives the test.
            using (var program = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    string line;
                    while ((line = program.StandardOutput.ReadLine()) != null && !line.StartsWith("Total execution time"))
                        output.AppendLine(line);
                }
                finally
                {
                    program.Kill();
                }
            }
            Assert.Contains("Data Present", output.ToString());
            Assert.Contains("Data cannot be posted for caf ID " + cafid + " because there are no attachments", output.ToString());
            Assert.Contains("Data cannot be posted for caf ID " + noMethod + " because there are no attachments", output.ToString());
        }

        [Fact]
        public void GetData_hands_a_queued_record_out_once()
        {
            // Queue's optional arguments fill attachedfilename, wsfilename and filePath, which
            // appear on the record as attachedFileNames, wsFileName and filePath.
            string cafid = Portal.Queue("eDistrict", "test_json", "a.pdf", "A.pdf", "/portal/files");
            PushDataClass record = Program.getData().Single(r => r.cafid == cafid);
            Assert.Equal(new[] { "test_json", Portal.Site + cafid, "TR-" + cafid, "a.pdf", "A.pdf", "eDistrict", "REC-" + cafid, "/portal/files" },
                new[] { record.spname, record.siteurl, record.transid, record.attachedFileNames, record.wsFileName, record.serviceMethod, record.recid, record.filePath });
            Assert.True(record.id > 0);
            // A second getData no longer returns the record that the first call handed out.
            Assert.DoesNotContain(Program.getData(), r => r.cafid == cafid);
        }

        [Theory]
        [InlineData("eDistrict")]
        [InlineData("BoilerCallLetter")]
        [InlineData("GenericNonCafAttachment")]
        public void AttachFiles_stores_each_named_file_from_the_folder_of_its_method(string method)
        {
            // Names are separated by "~". The attached names are the files on disk, and the
            // matching ws names are what file_name stores, pair by pair in order.
            string cafid = Portal.Queue(method, "test_json", "scan.pdf~photo.png", "Scan.pdf~Photo.png", "/tmp/melrabex-tests/generic/" + method);
            PushDataClass record = Portal.Take(cafid);
            // The folder differs by method: BoilerCallLetter uses
            // boilercallletter/<transid>/<recid>/axp_gridattach_2, GenericNonCafAttachment uses
            // the record's filePath, and any other method uses caf/<cafid>.
            string folder = method == "BoilerCallLetter" ? "/tmp/melrabex-tests/boilercallletter/TR-" + cafid + "/REC-" + cafid + "/axp_gridattach_2"
                : method == "GenericNonCafAttachment" ? record.filePath : "/tmp/melrabex-tests/caf/" + cafid;
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "scan.pdf"), new byte[] { 1, 2, 3, 4 });
            File.WriteAllBytes(Path.Combine(folder, "photo.png"), new byte[] { 250, 251 });

            Assert.True(Program.attachFiles(record));
            // Opening with FileShare.None throws an IOException unless attachFiles has released
            // its handles on the file.
            File.Open(Path.Combine(folder, "scan.pdf"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

            var rows = Portal.Rows("SELECT transid, file_name, file_type, file_size, file_value, attached_filename FROM attachments WHERE caf_id = @p0 ORDER BY id", cafid);
            // The size is the byte count and the value is Base64 of the bytes: 1,2,3,4 give
            // "AQIDBA==" and 250,251 give "+vs=". Ordering by id puts the rows in the order of the
            // names.
            Assert.Equal(new[] { "TR-" + cafid, "Scan.pdf", "application/pdf", "4", "AQIDBA==", "scan.pdf" }, rows[0].Select(Convert.ToString));
            Assert.Equal(new[] { "TR-" + cafid, "Photo.png", "image/png", "2", "+vs=", "photo.png" }, rows[1].Select(Convert.ToString));
        }

        [Fact]
        public void AttachFiles_refuses_a_record_whose_name_counts_differ_or_whose_file_is_missing()
        {
            // uneven has two attached names but one ws name; missing names a file that is never
            // written.
            PushDataClass uneven = Portal.Take(Portal.Queue("eDistrict", "test_json", "a.pdf~b.pdf", "A.pdf"));
            PushDataClass missing = Portal.Take(Portal.Queue("eDistrict", "test_json", "absent.pdf", "Absent.pdf"));
            Directory.CreateDirectory("/tmp/melrabex-tests/caf/" + uneven.cafid);
            File.WriteAllText("/tmp/melrabex-tests/caf/" + uneven.cafid + "/a.pdf", "a");

            Assert.False(Program.attachFiles(uneven));
            Assert.False(Program.attachFiles(missing));
            // Neither refusal leaves a row behind.
            Assert.Empty(Portal.Rows("SELECT id FROM attachments WHERE caf_id IN (@p0, @p1)", uneven.cafid, missing.cafid));
        }

        [Fact]
        public void AttachFiles_lets_a_record_without_attachment_names_go_on()
        {
            PushDataClass record = Portal.Take(Portal.Queue("CISFactory", "test_json"));
            Assert.True(Program.attachFiles(record));
            // attachedFiles is empty, not null, when no names are given.
            Assert.Empty(record.attachedFiles);
        }
    }
}
