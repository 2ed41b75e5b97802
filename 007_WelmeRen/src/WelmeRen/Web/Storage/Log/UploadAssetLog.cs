/*
 * Records storage changes as steps in a job log. OnChangeBegin reuses the last step when it has
 * the same name and identity parameters, passing the new change parameters to it; otherwise it
 * appends a new step. OnChangeEnd and OnChangeAbort act only on the last step and throw when it
 * does not match, so a change must be ended or aborted before another one begins. IsChangeEnd
 * searches every step, not just the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeRen.Web.Storage.Log
{
    using IO;

    public class UploadAssetLog: ProcessLog, IStorageChangeRecorder
    {
        public UploadAssetLog(string logFilePath) : base(logFilePath) { }

        public UploadAssetLog(Job job, string logFilePath) : base(job, logFilePath) { }

        #region Storage change operation

        /// <summary>
        /// An empty or null change name throws before any step is inspected.
        /// </summary>
        public void OnChangeBegin(string changeName, IEnumerable<KeyValuePair<string, string>> identityParams, IEnumerable<KeyValuePair<string, string>> changeParams)
        {
            if (string.IsNullOrEmpty(changeName))
            {
                throw new ArgumentNullException("changeName");
            }

            #region Same Step Credit

            bool sameChange = false;    // If true, the step AppendJobStep will be ignored, otherwise a new step will be appended.
            if (LastJobStep != null)
            {
                // ValidateLastJobStep signals a mismatch by throwing, and any exception here is
                // taken to mean a new change. For example, if the last step is "Upload" with id=5,
                // Begin("Upload", id=5) reuses it, while Begin("Upload", id=6) appends a new step.
                try
                {
                    // Validate the last step.
                    ValidateLastJobStep(changeName, identityParams);
                    sameChange = true;
                }
                catch
                {
                    sameChange = false;
                }
            }

            if (sameChange)
            {
                // No new step is appended, only update the parameters.
                bool hasNewItems = false;
                UpdateJobItemParams(LastJobStep, changeParams, ref hasNewItems);
                return;
            }

            #endregion

            #region Append New Step

            // Identity parameters go first, then change parameters. A null collection is skipped,
            // and duplicate keys are not filtered out.
            List<JobParameter> allParams = new List<JobParameter>();
            if (identityParams != null)
            {
                foreach(var it in identityParams)
                {
                    allParams.Add(new JobParameter(it.Key, it.Value));
                }
            }
            if (changeParams != null)
            {
                foreach (var it in changeParams)
                {
                    allParams.Add(new JobParameter(it.Key, it.Value));
                }
            }

            JobStep jobStep = new JobStep(changeName, allParams);
            AppendJobStep(jobStep);

            #endregion
        }

        public void OnChangeEnd(string changeName, IEnumerable<KeyValuePair<string, string>> identityParams, IEnumerable<KeyValuePair<string, string>> changeParams)
        {
            // If another change was begun after this one, the name check throws
            // InvalidOperationException and the step is not ended.
            ValidateLastJobStep(changeName, identityParams);
            EndLastJobStep(changeParams);
        }

        public void OnChangeAbort(string changeName, IEnumerable<KeyValuePair<string, string>> identityParams, IEnumerable<KeyValuePair<string, string>> changeParams)
        {
            ValidateLastJobStep(changeName, identityParams);
            AbortLastJobStep(changeParams);
        }

        /// <summary>
        /// Check if a change has ended
        /// </summary>
        public bool IsChangeEnd(string changeName, IEnumerable<KeyValuePair<string, string>> identityParams)
        {
            // SingleOrDefault throws if more than one step matches. With null identityParams,
            // every step with this name matches, so two "Upload" steps would throw, whereas
            // querying id=5 against steps with ids 5 and 6 finds exactly one.
            var changeStep = this.Job.Steps.SingleOrDefault(it =>
            {
                if (it.Name != changeName)
                {
                    return false;
                }

                    if (identityParams != null)
                    {
                        foreach(var identityParam in identityParams)    // Check identity parameters
                        {
                            var initParam = it.Parameters.FindByNameValue(identityParam.Key, identityParam.Value);
                        if (initParam == null)
                        {
                            return false;
                        }
                    }
                }
                    return true;
                });
            if (changeStep == null)
            {
                return false;
            }
            // Only the End status counts; a matching step with any other status returns false.
            return changeStep.Status == JobStatus.End;
        }
        #endregion

        #region Utilities

        /// <summary>
        /// The step may carry extra parameters, but each identity parameter must be present with
        /// the same name and value.
        /// </summary>
        private void ValidateLastJobStep(string changeName, IEnumerable<KeyValuePair<string, string>> identityParams)
        {
            if(string.IsNullOrEmpty(changeName))
            {
                throw new ArgumentNullException("changeName");
            }

            JobStep lastJobStep = LastJobStep;
            if (lastJobStep == null)
            {
                // OnChangeBegin catches this when the log has no steps, while OnChangeEnd and
                // OnChangeAbort let it propagate to the caller.
                throw new NullReferenceException("LastJobStep");
            }
            if (lastJobStep.Name != changeName)
            {
                throw new InvalidOperationException("Job's last step doesn't match the change name.");
            }
            if (identityParams != null)
            {
                foreach(var it in identityParams)
                {
                    if (lastJobStep.Parameters.FindByNameValue(it.Key, it.Value) == null)
                    {
                        throw new InvalidOperationException("Job's last step doesn't match the identity parameters.");
                    }
                }
            }
        }
        #endregion
    }
}
