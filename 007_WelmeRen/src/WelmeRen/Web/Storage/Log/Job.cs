/*
 * Defines the XML-serializable model of a logged job. A Job has a name, a status and parameters,
 * plus an ordered list of JobStep entries that carry the same three things through JobItem.
 * Parameters are name/value pairs, with the name as an attribute and the value as element text.
 * ProcessLog loads and saves this tree as a whole, so every type keeps a parameterless
 * constructor, which XmlSerializer needs to rebuild objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace WelmeRen.Web.Storage.Log
{
    [XmlType(TypeName = "Parameter")]
    public class JobParameter
    {
        public JobParameter()
        {
        }

        /// <summary>
        /// Both name and value must be non-empty, so an empty string is rejected just as null is.
        /// </summary>
        public JobParameter(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            if (string.IsNullOrEmpty(value))
                throw new ArgumentNullException("value");

            Name = name;
            Value = value;
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    public class JobParameters : List<JobParameter>
    {
        public JobParameters()
        {
        }

        public JobParameter FindByName(string parameterName)
        {
            // Returns null when no parameter has this name; SingleOrDefault throws
            // InvalidOperationException if two parameters share it, so names must stay unique
            // within one list.
            return this.SingleOrDefault(it => it.Name == parameterName);
        }

        public JobParameter FindByNameValue(string parameterName, string parameterValue)
        {
            return this.SingleOrDefault(it => it.Name == parameterName && it.Value == parameterValue);
        }

        public string GetValue(string parameterName)
        {
            var findResult = FindByName(parameterName);
            return findResult == null ? null : findResult.Value;
        }
    }

    public class JobItem
    {
        /// <summary>
        /// Created along with the object so the get-only Parameters collection is never null, both
        /// for the constructor's AddRange and for XmlSerializer, which fills read-only collection
        /// properties in place.
        /// </summary>
        private JobParameters _parameters = new JobParameters();

        public JobItem()
        {
        }

        /// <summary>
        /// Unlike JobParameter, only a null name is rejected, so an empty name passes. A null
        /// parameter sequence leaves the list empty, and a new item always starts in Begin.
        /// </summary>
        public JobItem(string itemName, IEnumerable<JobParameter> parameters)
        {
            if (itemName == null)
                throw new ArgumentNullException("itemName");

            Name = itemName;

            if (parameters != null)
                Parameters.AddRange(parameters);

            Status = JobStatus.Begin;
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("status")]
        public JobStatus Status { get; set; }

        public JobParameters Parameters
        {
            get { return _parameters; }
        }

        public bool NameMatches(string name)
        {
            return name == Name;
        }
    }

    [XmlType(TypeName = "JobStep")]
    public class JobStep : JobItem
    {
        public JobStep()
        {
        }

        public JobStep(string stepName, IEnumerable<JobParameter> stepParams) : base(stepName, stepParams)
        {
        }
    }

    [XmlType(TypeName = "Job")]
    public class Job : JobItem
    {
        private List<JobStep> _jobSteps = new List<JobStep>();

        public Job()
        {
        }

        public Job(string jobName, IEnumerable<JobParameter> jobParams) : base(jobName, jobParams)
        {
        }

        public List<JobStep> Steps
        {
            get { return _jobSteps; }
        }
    }
}
