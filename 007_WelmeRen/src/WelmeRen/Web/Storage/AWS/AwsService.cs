/*
 * Holds one shared AwsConsumer that is created on first use and dropped when CurrentEnvironment
 * changes, so the next read builds a new one. Creation picks a Nitrogen environment from the
 * current host environment and builds the consumer settings and AwsSettings from it.
 */
using static WelmeRen.Web.Storage.Data.StorageEnums;


namespace WelmeRen.Web.Storage.AWS
{
    public static class AwsService
    {
        /// <summary>
        /// Starts from EnvironmentSetting when the type loads; setting an equal value later leaves
        /// the cached consumer in place.
        /// </summary>
        private static NitrogenEnvironment _currentEnvironment = EnvironmentSetting.CurrentNitrogenEnvironment;

        private static object g_monitorObj = new object();
        private static AwsConsumer _awsConsumer = null;

        public static NitrogenEnvironment CurrentEnvironment
        {
            get
            {
                return _currentEnvironment;
            }
            set
            {
                if (_currentEnvironment == value)
                {
                    return;
                }

                _currentEnvironment = value;
                lock (g_monitorObj)
                {
                    _awsConsumer = null;
                }
            }

        }

        /// <summary>
        /// Double-checked: the unlocked null test skips the lock once a consumer exists, and the
        /// second test inside the lock stops two threads that both saw null from each building a
        /// consumer.
        /// </summary>
        public static AwsConsumer AwsConsumer
        {
            get
            {
                if (_awsConsumer == null)
                {
                    lock (g_monitorObj)
                    {
                        if (_awsConsumer == null)
                        {
                            _awsConsumer = CreateAwsConsumer();
                        }
                    }
                }
                return _awsConsumer;
            }
        }

        /// <summary>
        /// Development maps to Staging, and PreProduction and Production both map to Production;
        /// any other host value keeps the Nitrogen environment read from EnvironmentSetting.
        /// </summary>
        private static AwsConsumer CreateAwsConsumer()
        {
            var nitrogenEnv = EnvironmentSetting.CurrentNitrogenEnvironment;
            var awsEnv = EnvironmentSetting.CurrentAWSEnvironment;
            switch (awsEnv)
            {
                case AutoCADWSHostEnv.Development:
                    {
                        nitrogenEnv = NitrogenEnvironment.Staging;
                        break;
                    }

                case AutoCADWSHostEnv.PreProduction:
                case AutoCADWSHostEnv.Production:
                    {
                        nitrogenEnv = NitrogenEnvironment.Production;
                        break;
                    }
            }

            var consumerSettings = new ConsumerHelpers.Settings(nitrogenEnv);
            var settings = ConsumerHelpers.Identity.ConsumerSettings.CreateFrom(consumerSettings);

            var awsSettings = new AwsSettings(EnvironmentSetting.CurrentAWSEnvironment);                        

            return new AwsConsumer(settings, awsSettings);
            }

        }
    }
