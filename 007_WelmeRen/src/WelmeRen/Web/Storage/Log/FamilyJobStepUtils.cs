/*
 * Builds the JobStep objects for the single storage actions of a family job. Each step is named by
 * one of the public step-name constants and carries its inputs as JobParameter entries keyed by
 * the name constants. Upload, update and delete steps check their string arguments before
 * building. Index, list and TOC steps take no parameters. Code that reads steps back can match on
 * these same public constants.
 */
using System;
using System.Collections.Generic;

namespace WelmeRen.Web.Storage.Log
{
    public static class FamilyJobStepUtils
    {
        public const string AddFolderStepName = "AddFolder";
        public const string DeleteFolderStepName = "DeleteFolder";
        public const string UploadFileStepName = "UploadFile";
        public const string UpdateFileStepName = "UpdateFile";
        public const string DeleteFileStepName = "DeleteFile";
        public const string FolderName = "FolderName";
        public const string LocalFilePathName = "LocalFilePath";
        public const string ServerFilePathName = "ServerfilePath";
        public const string ParentIdName = "ParentId";
        public const string IdName = "Id";
        public const string IndexAssetStepName = "IndexAsset";
        public const string UpdateListStepName = "UpdateList";
        public const string UpdateTocStepName = "UpdateToc";


        public static JobStep CreateUploadFileStep(string localFilePath)
        {
            // Null and empty both throw ArgumentNullException, so an upload step never carries an
            // empty local path.
            if (string.IsNullOrEmpty(localFilePath))
                throw new ArgumentNullException("localFilePath");

            var parameters = new List<JobParameter>()
            {
                new JobParameter(LocalFilePathName, localFilePath)
            };

            return new JobStep(FamilyJobStepUtils.UploadFileStepName, parameters);
        }

        public static JobStep CreateUpdateFileStep(string fileId, string localFilePath)
        {
            // The arguments are checked in order, so when both are empty the exception names
            // fileId.
            if (string.IsNullOrEmpty(fileId))
                throw new ArgumentNullException("fileId");
            if (string.IsNullOrEmpty(localFilePath))
                throw new ArgumentNullException("localFilePath");

            var parameters = new List<JobParameter>()
            {
                new JobParameter(IdName, fileId),
                new JobParameter(LocalFilePathName, localFilePath)
            };

            return new JobStep(FamilyJobStepUtils.UpdateFileStepName, parameters);
        }

        public static JobStep CreateDeleteFileStep(string fileId, string serverFilePath)
        {
            // The step keeps both the id and the server path, so a delete step identifies its file
            // by both values.
            if (string.IsNullOrEmpty(fileId))
                throw new ArgumentNullException("fileId");
            if (string.IsNullOrEmpty(serverFilePath))
                throw new ArgumentNullException("serverFilePath");

            var parameters = new List<JobParameter>()
            {
                new JobParameter(IdName, fileId),
                new JobParameter(ServerFilePathName, serverFilePath)
            };

            return new JobStep(FamilyJobStepUtils.DeleteFileStepName, parameters);
        }

        public static JobStep CreateIndexAssetStep()
        {
            // Passes null instead of a parameter list because this step has no inputs.
            return new JobStep(IndexAssetStepName, null);
        }

        public static JobStep CreateUpdateListStep()
        {
            return new JobStep(UpdateListStepName, null);
        }

        public static JobStep CreateUpdateTocStep()
        {
            return new JobStep(UpdateTocStepName, null);
        }
    }
}
