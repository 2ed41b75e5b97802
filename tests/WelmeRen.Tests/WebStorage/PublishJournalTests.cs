/*
 * Tests UploadAssetLog, a journal file that records each upload or delete step as it begins and
 * ends, so a publish cut off midway can be read back from the path and resumed. Each test instance
 * writes to its own GUID-named temporary file, which Dispose deletes. A step begun with an
 * OnBefore call blocks any new step until it is ended, and ending a step other than the open one
 * is refused.
 */
using System;
using System.IO;
using WelmeRen.Web.Storage.Data;
using WelmeRen.Web.Storage.Log;
using Xunit;

namespace WelmeRen.Tests.WebStorage
{
    public class PublishJournalTests : IDisposable
    {
        private readonly string _logPath = Path.Combine(Path.GetTempPath(), "wr-journal-" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose()
        {
            File.Delete(_logPath);
        }

        [Fact]
        public void AnInterruptedPublishResumesFromTheJournal()
        {
            // The two-argument constructor starts a new journal for the given job at the path.
            var log = new UploadAssetLog(FamilyJobUtils.CreateAddFamilyJob("Pump", @"C:\assets\Pump", "/Fluids"), _logPath);
            log.BeginJob();
            log.OnBeforeUploadFile(@"C:\assets\Pump\family.xml");
            log.OnAfterUploadFile(@"C:\assets\Pump\family.xml", new ResourceId("folder-1"), new ResourceId("file-1"));
            log.OnBeforeUploadFile(@"C:\assets\Pump\pump.ipt");
            // The process stops here; a new run reads the journal back.

            var resumed = new UploadAssetLog(_logPath);
            // The path-only constructor reads the job, its status and its steps back from the
            // file.
            Assert.True(resumed.Job.IsAddFamilyJob());
            Assert.Equal("Pump", resumed.Job.FamilyName());
            Assert.Equal("/Fluids", resumed.Job.CategoryPath());
            Assert.Equal(JobStatus.Begin, resumed.Job.Status);
            // family.xml had its OnAfter call, so it counts as uploaded; pump.ipt was only begun.
            Assert.True(resumed.IsFileUploadedLastTime(@"C:\assets\Pump\family.xml"));
            Assert.False(resumed.IsFileUploadedLastTime(@"C:\assets\Pump\pump.ipt"));
            // The first step keeps the file id passed to OnAfterUploadFile.
            Assert.Equal("file-1", resumed.Job.Steps[0].Parameters.GetValue("Id"));

            // Beginning the unfinished step again reuses it instead of adding one.
            resumed.OnBeforeUploadFile(@"C:\assets\Pump\pump.ipt");
            resumed.OnAfterUploadFile(@"C:\assets\Pump\pump.ipt", new ResourceId("folder-1"), new ResourceId("file-2"));
            resumed.EndJob();

            var done = new UploadAssetLog(_logPath);
            // Two steps, not three: the begun pump.ipt step was reused when it was begun again.
            Assert.Equal(2, done.Job.Steps.Count);
            Assert.True(done.IsFileUploadedLastTime(@"C:\assets\Pump\pump.ipt"));
            Assert.Equal(JobStatus.End, done.Job.Status);
        }

        [Fact]
        public void ANewStepCannotBeginBeforeTheLastOneEnds()
        {
            var log = new UploadAssetLog(FamilyJobUtils.CreateUpdateFamilyJob("3f2a", @"C:\assets\Pump"), _logPath);
            // The step is journaled without BeginJob, as reading FamilyId back from the file
            // shows.
            log.OnBeforeDeleteFolder(new ResourceId("folder-7"));
            Assert.Throws<LastStepNotEndedException>(() => log.OnBeforeUploadFile(@"C:\assets\Pump\family.xml"));

            // An abort leaves the folder not counted as deleted, and a new step is still refused
            // afterwards.
            log.OnAbortDeleteFolder(new ResourceId("folder-7"));
            Assert.False(log.IsFolderDeletedLastTime(new ResourceId("folder-7")));
            Assert.Throws<LastStepNotEndedException>(() => log.OnBeforeUploadFile(@"C:\assets\Pump\family.xml"));
            Assert.Equal("3f2a", new UploadAssetLog(_logPath).Job.FamilyId());
        }

        [Fact]
        public void EndingAStepOtherThanTheLastIsRefused()
        {
            var log = new UploadAssetLog(FamilyJobUtils.CreateAddFamilyJob("Pump", @"C:\assets\Pump", "/"), _logPath);
            log.OnBeforeUploadFile(@"C:\assets\Pump\a.png");
            // The open step is a.png, so ending b.png throws InvalidOperationException rather than
            // LastStepNotEndedException.
            Assert.Throws<InvalidOperationException>(() => log.OnAfterUploadFile(@"C:\assets\Pump\b.png", ResourceId.Null, ResourceId.Null));
        }
    }
}
