using System;
using System.IO;

namespace WelmeRen.Core.AssetPublish.Objects
{
    /// <summary>
    /// Repesents parameter and output relating to a single variant
    /// </summary>
    public class VariantParallelProcessData
    {
        public VariantParallelProcessData()
        {
            this.StreamError = null;
            // -1 marks a process that has not been started.
            this.ProcessId = -1;
        }

        /// <summary>
        /// Name of a variant
        /// </summary>
        public string VariantName
        {
            get; set;
        }

        /// <summary>
        /// The path of file passing to variant process executable
        /// </summary>
        public string InputFileName
        {
            get; set;
        }

        /// <summary>
        /// The path of file which is a signal for process return value
        /// </summary>
        public string ExitFileName
        {
            get; set;
        }

        /// <summary>
        /// The path of file which is the output of variant process executable
        /// </summary>
        public string DwgOutputFileName
        {
            get; set;
        }

        /// <summary>
        /// The path of the drawing template file used when process 2D DWG for publish
        /// </summary>
        public string DwgTemplateFileName
        {
            get; set;
        }

        /// <summary>
        /// The process id when it is created
        /// </summary>
        public int ProcessId
        {
            get; set;
        }

        /// <summary>
        /// The path of the file that error messages will be written to 
        /// </summary>
        public string ErrorFileName
        {
            get; set;
        }

        public StreamWriter StreamError
        {
            get; set;
        }

        /// <summary>
        /// To check the variant process is successsful or not
        /// </summary>        
        public bool ProcessFailed()
        {
            // Failure is the default; only an exit file that holds exactly "5" counts as success.
            bool ret = true;

            // process is fail if process exit file status 
            string exitValue = null;

            // A missing or unset exit file leaves exitValue null, and Compare with null is
            // non-zero, so this reports failure.
            if (ExitFileName != null && File.Exists(ExitFileName))
            {
                exitValue = File.ReadAllText(ExitFileName);
            }

            // Any extra text or newline around "5" makes the comparison fail.
            if (String.Compare(exitValue, "5", StringComparison.OrdinalIgnoreCase) == 0)
            {
                ret = false;
            }

            return ret;
        }
    }
}
