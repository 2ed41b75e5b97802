/*
 * Creates add-family and update-family Job objects and reads them back through extension methods.
 * The create methods store their arguments as JobParameter entries under private key constants.
 * The accessors look up those same keys in job.Parameters, so the values can only be read back
 * through this class. Each accessor and type test throws NullReferenceException for a null job
 * before touching any member.
 */
using System;
using System.Collections.Generic;

namespace WelmeRen.Web.Storage.Log
{
    public static class FamilyJobUtils
    {
        private const string _familyNameParamName = "FamilyName";
        private const string _localAssetPathName = "LocalAssetPath";
        private const string _categoryPathName = "CategoryPath";
        private const string _familyIdName = "FamilyId";


        private const string _addFamilyJobName = "AddFamily";
        private const string _updateFamilyJobName = "UpdateFamily";

        #region Fluent API
        public static Job CreateAddFamilyJob(string familyName, string localAssetPath, string categoryPath)
        {
            // No argument is checked here, unlike the step builders in FamilyJobStepUtils.
            var parameters = new List<JobParameter>()
            {
                new JobParameter(_familyNameParamName, familyName),
                new JobParameter(_localAssetPathName, localAssetPath),
                new JobParameter(_categoryPathName, categoryPath)
            };

            return new Job(_addFamilyJobName, parameters);
        }

        public static Job CreateUpdateFamilyJob(string familyId, string localAssetPath)
        {
            var parameters = new List<JobParameter>()
            {
                new JobParameter(_familyIdName, familyId),
                new JobParameter(_localAssetPathName, localAssetPath)
            };

            return new Job(_updateFamilyJobName,parameters);
        }

        public static bool IsAddFamilyJob(this Job job)
        {
            // Extension methods can be called on a null reference. This check raises the exception
            // with the name "job" before job.NameMatches is reached.
            if (job == null)
                throw new NullReferenceException("job");
            return job.NameMatches(_addFamilyJobName);
        }

        public static bool IsUpdateFamilyJob(this Job job)
        {
            if (job == null)
                throw new NullReferenceException("job");
            return job.NameMatches(_updateFamilyJobName);
        }

        public static string FamilyName(this Job job)
        {
            if (job == null)
                throw new NullReferenceException("job");
            // FamilyName and CategoryPath are set only by CreateAddFamilyJob, and FamilyId only by
            // CreateUpdateFamilyJob. Calling the wrong accessor looks up a key the job was not
            // built with.
            return job.Parameters.GetValue(_familyNameParamName);
        }

        public static string LocalAssetPath(this Job job)
        {
            if (job == null)
                throw new NullReferenceException("job");
            return job.Parameters.GetValue(_localAssetPathName);
        }

        public static string CategoryPath(this Job job)
        {
            if (job == null)
                throw new NullReferenceException("job");
            return job.Parameters.GetValue(_categoryPathName);
        }

        public static string FamilyId(this Job job)
        {
            if (job == null)
                throw new NullReferenceException("job");
            return job.Parameters.GetValue(_familyIdName);
        }
        #endregion Fluent API

    }
}
