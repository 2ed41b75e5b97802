/*
 * Keeps a Job and its steps mirrored in a file and saves the whole tree after each state change.
 * It is opened either from an existing file, which is loaded at once, or from a new Job, which is
 * written at once. Callers then begin, end or abort the job, append steps one at a time, and close
 * the latest step with End or Abort while merging result parameters into it. A save happens only
 * when a status or parameter value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeRen.Utils;

namespace WelmeRen.Web.Storage.Log
{
    public class ProcessLog
    {
        public ProcessLog(string logFilePath)
        {
            if (string.IsNullOrEmpty(logFilePath))
                throw new ArgumentNullException("logFilePath");

            LogFilePath = logFilePath;

            Read();
        }

        /// <summary>
        /// Writes immediately, so the file reflects the given Job as soon as construction returns.
        /// </summary>
        public ProcessLog(Job job, string logFilePath)
        {
            if (string.IsNullOrEmpty(logFilePath))
                throw new ArgumentException("logFilePath");

            if (job == null)
                throw new ArgumentNullException("job");

            LogFilePath = logFilePath;
            Job = job;

            Write();
        }

        public string LogFilePath { get; private set; }

        public Job Job { get; private set; }

        public void BeginJob()
        {
            if (Job == null)
                throw new NullReferenceException("Job");

            // Skipping the write when the status is already Begin avoids saving an unchanged tree.
            // A Job built with a name already starts in Begin, so calling this on a new job saves
            // nothing.
            if (Job.Status != JobStatus.Begin)
            {
                Job.Status = JobStatus.Begin;
                Write();
            }
        }

        public void EndJob()
        {
            if (Job == null)
                throw new NullReferenceException("Job");

            if (Job.Status != JobStatus.End)
            {
                Job.Status = JobStatus.End;
                Write();
            }
        }

        public void AbortJob()
        {
            if (Job == null)
                throw new NullReferenceException("Job");

            if (Job.Status != JobStatus.Abort)
            {
                Job.Status = JobStatus.Abort;
                Write();
            }
        }

        public JobStep LastJobStep
        {
            get
            {
                if (Job == null)
                    throw new NullReferenceException("Job");

                return Job.Steps.LastOrDefault();
            }
        }

        public void AppendJobStep(JobStep jobStep)
        {
            if (jobStep == null)
                throw new ArgumentNullException("jobStep");

            if (Job == null)
                throw new NullReferenceException("Job");

            // Only an End status lets a new step follow. A last step still in Begin or set to
            // Abort both raise LastStepNotEndedException, so an aborted step has to be ended
            // through EndLastJobStep first.
            if (LastJobStep != null &&
                LastJobStep.Status != JobStatus.End)
                throw new LastStepNotEndedException();

            Job.Steps.Add(jobStep);

            Write();
        }

        public void EndLastJobStep(IEnumerable<KeyValuePair<string, string>> newParams)
        {
            var lastStep = LastJobStep;

            if (lastStep == null)
                throw new NullReferenceException("LastJobStep");

            var changed = false;

            if (lastStep.Status != JobStatus.End)
            {
                lastStep.Status = JobStatus.End;
                changed = true;
            }

            // The flag is passed by reference, so a parameter change alone still causes one Write
            // even when the status was already End.
            UpdateJobItemParams(lastStep, newParams, ref changed);

            if (changed)
                Write();
        }

        public void AbortLastJobStep(IEnumerable<KeyValuePair<string, string>> newParams)
        {
            var lastStep = LastJobStep;

            if (lastStep == null)
                throw new NullReferenceException("LastJobStep");

            var changed = false;

            if (lastStep.Status != JobStatus.Abort)
            {
                lastStep.Status = JobStatus.Abort;
                changed = true;
            }

            UpdateJobItemParams(lastStep, newParams, ref changed);

            if (changed)
                Write();
        }

        /// <summary>
        /// Virtual so a subclass can change where the Job comes from; the path constructor calls it
        /// during construction.
        /// </summary>
        protected virtual void Read()
        {
            if (string.IsNullOrEmpty(LogFilePath))
                throw new NullReferenceException("LogFilePath");

            Job = SerializableUtil.Load<Job>(LogFilePath);
        }

        protected virtual void Write()
        {
            if (string.IsNullOrEmpty(LogFilePath))
                throw new NullReferenceException("LogFilePath");

            if (Job == null)
                throw new NullReferenceException("Job");

            SerializableUtil.Save<Job>(Job, LogFilePath);
        }

        /// <summary>
        /// Merges pairs into the item's parameters. A null sequence changes nothing, an existing
        /// name with a different value is overwritten, and an unknown name is appended. For
        /// example, with {A=1} and input {A=1, B=2}, A stays, B is added and changed becomes true.
        /// A new key whose value is null or empty makes the JobParameter constructor throw. The
        /// flag is only ever set to true, never cleared.
        /// </summary>
        protected void UpdateJobItemParams(JobItem item, IEnumerable<KeyValuePair<string, string>> changeParams,
            ref bool changed)
        {
            if (changeParams == null)
                return;

            foreach (var changeParam in changeParams)
            {
                var prevParam = item.Parameters.FindByName(changeParam.Key);

                if (prevParam != null)
                {
                    if (changeParam.Value != prevParam.Value)
                    {
                        prevParam.Value = changeParam.Value;

                        changed = true;
                    }
                }
                else
                {
                    var param = new JobParameter(changeParam.Key, changeParam.Value);

                    item.Parameters.Add(param);

                    changed = true;
                }
            }
        }
    }
}
