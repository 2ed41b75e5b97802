using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Main;
using WelmeRen.Linq;

namespace WelmeRen.Core.AssetService.Objects
{
	internal class ServerDataServiceController
	{

		private readonly AssetDataService m_dataService;
		private Task m_initializationTask;
		private CancellationTokenSource m_initializationCancellationTokenSource;
		private readonly AsyncLocal<CancellationTokenSource> m_runCancellationTokenSource = new AsyncLocal<CancellationTokenSource>();
		public ServerDataServiceController( AssetDataService dataService )
		{
			m_dataService = dataService;
		}

		public void LoadServerAssets( DataSourceType sourceTypes, bool forceFromCloud = false, bool async = true )
		{
			// Only need to init a cloud source once.
			ServerAssetDataSource[] cloudDataSources = AssetDataSource.GetAll( sourceTypes ).
				OfType<ServerAssetDataSource>().
				Where( cs => !cs.Loaded ).
				ToArray();
			if( cloudDataSources.Length == 0 )
				return;

			// Cancels any earlier background initialization before starting a new one, so two runs
			// don't initialize sources concurrently.
			CancelAllCloudActivities();


			InitializeDataSources( cloudDataSources, forceFromCloud, async );
		}


		private void InitializeDataSources( ServerAssetDataSource[] cloudDataSources, bool forceFromCloud = false, bool async = true )
		{
			if( async )
			{
				CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
				m_initializationCancellationTokenSource = cancellationTokenSource;

				// Create and start a task to asynchronously initiate all newely found datasources and cache their data locally.
				Task initializationTask = Task.Factory.StartNew( () =>
				{
					m_runCancellationTokenSource.Value = cancellationTokenSource;
					InitializeServerAssets( cloudDataSources, forceFromCloud, async );
				}, cancellationTokenSource.Token );
				m_initializationTask = initializationTask;

				// Add a continuation to the initialization task to release reference and clean it up.
				initializationTask.ContinueWith( ( task ) =>
				{
					// Clears the fields only if a later call has not already replaced them.
					Interlocked.CompareExchange( ref m_initializationTask, null, initializationTask );
					Interlocked.CompareExchange( ref m_initializationCancellationTokenSource, null, cancellationTokenSource );
				} );
			}
			else
			{
				InitializeServerAssets( cloudDataSources, forceFromCloud, async );
			}
		}

		private void CheckForInitializationCancellation()
		{
			// Null in synchronous mode, in which case no cancellation is ever observed.
			CancellationTokenSource cancellationTokenSource = m_runCancellationTokenSource.Value;
			if( cancellationTokenSource != null )
				cancellationTokenSource.Token.ThrowIfCancellationRequested();
		}

		private void InitializeServerAssets( ServerAssetDataSource[] dataSources, bool forceFromCloud, bool async = true )
		{
			DataSourceInitializer dsInitializer = new DataSourceInitializer( dataSources, this, forceFromCloud, async );
			dsInitializer.PerformInitialization();
		}

		/// <summary>
		/// Performs the specified action against each family in the specified data source. This is performed
		/// in parallel for each family to improve performance.
		/// </summary>
		/// <param name="cloudDataSource"></param>
		/// <param name="action"></param>
		private static void RunInParallelForAllCloudFamilies( AssetDataSource cloudDataSource, Action<CloudFamily> action, CancellationTokenSource cancellationTokenSource )
		{
			try
			{
				ParallelOptions parallelOpts = new ParallelOptions();
				parallelOpts.CancellationToken = cancellationTokenSource.Token;
				// Caps the number of families processed at once to 4.
				parallelOpts.MaxDegreeOfParallelism = 4;
				Parallel.ForEach( cloudDataSource.RootCategory.AllContainingFamilies.Cast<CloudFamily>(), parallelOpts, ( fm ) =>
				{
					// Perform the designated action for each family
					action( fm );

					// Stop if the caller requested to cancel
					parallelOpts.CancellationToken.ThrowIfCancellationRequested();
				} );
			}
			catch( AggregateException ex )
			{
				// Returning false rethrows every inner exception, so errors from the action escape
				// this method; only cancellation and disposal are swallowed.
				ex.Handle( ( innerE ) =>
				{
					return false;
				} );
			}
			catch( OperationCanceledException )
			{
				// Ignore if stopped early by caller.
			}
			catch( ObjectDisposedException )
			{
				// Stop if the cancellation token was already disposed.
			}
		}

		public void SetAutoProxyStatus( bool useProxy )
		{
			foreach( AssetDataSource cloudDataSource in m_dataService.AssetDataSources.AllCloudDataSources )
			{
				( ( ServerAssetDataAdapter )cloudDataSource.DataAdapter ).SetAutoProxyStatus( useProxy );
			}
		}

		public void WaitForAllCloudFamiliesLoaded()
		{
			if( m_initializationTask != null )
			{
				// HACK : Local time copy of task so it is not invalidated by dispose.
				Task thisTask = m_initializationTask;
				if( thisTask != null )
				{
					try
					{
						thisTask.Wait();
					}
					catch( AggregateException )
					{
						// Suppress any exception we may have had, there's nothing the caller can do.
					}
				}
			}
		}

		private void CancelInitialization()
		{
			if( m_initializationCancellationTokenSource != null )
				m_initializationCancellationTokenSource.Cancel();
		}

		public void CancelAllCloudActivities()
		{
			CancelInitialization();
			// Only the reference is dropped; the task may still be running until it observes the
			// cancelled token.
			m_initializationTask = null;
		}

		private class DataSourceInitializer
		{

			private readonly ServerDataServiceController Controller = null;
			private readonly ServerAssetDataSource[] dataSources;
			private readonly bool forceFromCloud = false;
			private SynchronizedCollection<ServerAssetDataSource> succeededDataSources = null;
			private readonly bool async;

			private bool m_allConnectionFailed = true;

			internal DataSourceInitializer( ServerAssetDataSource[] dataSources, ServerDataServiceController controller, bool forceFromCloud, bool async )
			{
				this.dataSources = dataSources;
				this.Controller = controller;
				this.forceFromCloud = forceFromCloud;
				this.async = async;

				// Index files are removed up front so the later download starts from an empty
				// index for each source.
				PreInitCleanup();
			}

			private void PreInitCleanup()
			{
				foreach( ServerAssetDataSource dataSource in dataSources )
				{
					( dataSource.DataAdapter as ServerAssetDataAdapter ).RemoveIndexFiles( dataSource );
				}
			}

			private bool IsCloudDataSource( ServerAssetDataSource dataSource )
			{
				DataSourceType serverDataSource = DataSourceType.DST_SERVER_SYSTEM | DataSourceType.DST_SERVER_PRIVATE | DataSourceType.DST_SERVER_PUBLIC;
				// True only when the source type is one of the three server flags (or a
				// combination of them).
				return serverDataSource.HasFlag( dataSource.DataSourceType );
			}

			private bool hasCloudDataSoruce( IEnumerable<ServerAssetDataSource> serverDataSources )
			{
				foreach( var item in serverDataSources )
				{
					if( IsCloudDataSource( item ) )
					{
						return true;
					}
				}

				return false;
			}

			private IEnumerable<ServerAssetDataSource> FilterDataSources()
			{
				// If cloud content is enabled, return all the datasources we found
				if( Settings.ContentSettings.CurrentSettings.IsCloudContentEnabled )
					return dataSources;

				List<ServerAssetDataSource> localOnlyDataSources = new List<ServerAssetDataSource>();

				// Otherwise, filter out the cloud datasources
				foreach( ServerAssetDataSource datasource in dataSources )
				{
					if( !IsCloudDataSource( datasource ) )
						localOnlyDataSources.Add( datasource );
				}

				return localOnlyDataSources;
			}

			internal void PerformInitialization()
			{
				IEnumerable<ServerAssetDataSource> dataSourcesToInit = FilterDataSources();
				bool hasCloudDataSource = hasCloudDataSoruce( dataSourcesToInit );

				// only show cloud UI features if cloud content enabled
				if( Settings.ContentSettings.CurrentSettings.IsCloudContentEnabled )
				{
					if( hasCloudDataSource )
						CloudAssetDataAdapter.SetStatusFlag( CloudContentStatus.CloudContentInitializing | CloudContentStatus.CloudContentEnabled | CloudContentStatus.CloudContentConnected );
				}
				else
				{
					CloudAssetDataAdapter.ClearStatusFlag( CloudContentStatus.CloudContentEnabled );

					// If we are not initializing anything now, return.
					if( dataSourcesToInit.Count() == 0 )
						return;
				}

				succeededDataSources = new SynchronizedCollection<ServerAssetDataSource>();
				m_allConnectionFailed = true;

				try
				{
					// Connections are tried in parallel; InitializeAdapter writes
					// m_allConnectionFailed and succeededDataSources from several threads.
					Parallel.ForEach( dataSourcesToInit, InitializeAdapter );
				}
				catch( AggregateException ex )
				{
					ex.Handle( ( innerE ) =>
					{
						// Returning true swallows every connection failure so the remaining
						// sources still get initialized.
						return true;
					} );
				}

				// Stop if the caller requested to cancel
				Controller.CheckForInitializationCancellation();
				// Connected is cleared only when every cloud source failed; one success keeps it
				// set.
				if( m_allConnectionFailed && hasCloudDataSource )
				{
					CloudAssetDataAdapter.ClearStatusFlag( CloudContentStatus.CloudContentConnected );
				}

				// Initialize each datasource (which we are confident we know). Fully initializing
				// synchronously is ideal for the latest version as it is only loaded once and these
				// operations do not affect the UI. If this is performance intensive for early startup
				// this logic can be moved into the background.
				if( !succeededDataSources.IsEmpty() )
				{
					ServerAssetDataSource[] cloudSources = succeededDataSources.ToArray();
					// Cleared because InitializeDataSource re-adds each source only after it
					// finishes without cancellation, so the collection ends up holding just the
					// fully initialized ones.
					succeededDataSources.Clear();

					foreach( ServerAssetDataSource dataSource in cloudSources )
					{
						InitializeDataSource( dataSource );
					}

					foreach( ServerAssetDataSource cloudDataSource in succeededDataSources )
					{
						InitializeCloudAssetChains( cloudDataSource );
					}
				}

				if( hasCloudDataSource )
					CloudAssetDataAdapter.ClearStatusFlag( CloudContentStatus.CloudContentInitializing );

				// Perform the rest of the initialization, including merge
				if( !succeededDataSources.IsEmpty() )
				{
					if( async )
					{
						// Not awaited and not tied to the cancellation token, so
						// WaitForAllCloudFamiliesLoaded does not wait for these notifications.
						Task.Factory.StartNew( () => Parallel.ForEach( succeededDataSources, PostInitializeDataSource ) );
					}
					else
					{
						foreach( ServerAssetDataSource dataSource in succeededDataSources )
						{
							PostInitializeDataSource( dataSource );
						}
					}
				}
			}

			private void InitializeAdapter( ServerAssetDataSource dataSource )
			{
				ServerAssetDataAdapter serverAdapter = ( ServerAssetDataAdapter )dataSource.DataAdapter;

				// Stop if the caller requested to cancel
				Controller.CheckForInitializationCancellation();

				// Successfully connected to a server
				if( serverAdapter.Initialize( Settings.ContentSettings.CurrentSettings.IsAutoProxyDetectionDisabled ) )
				{
					if( IsCloudDataSource( dataSource ) )
						m_allConnectionFailed = false;
				}
				// If not successful and we are doing forced update, ignore this data source.
				else if( forceFromCloud )
				{
					return;
				}


				succeededDataSources.Add( dataSource );
			}

			private void InitializeDataSource( ServerAssetDataSource dataSource )
			{
				// Initialize this data source's info
				dataSource.Initialize();

				// Stop if the caller requested to cancel
				Controller.CheckForInitializationCancellation();

				if( ( DataSourceType.DST_SYSTEM | DataSourceType.DST_SERVER_SYSTEM ).HasFlag( dataSource.DataSourceType ) )
				{
					// If SystemContentAssetDataSource has not been loaded at startup or loaded too late,
					// the merge operation will be deferred until its completion.
					if( FactoryCore.AssetDataService.AssetDataSources.SystemAssetDataSource != null )
						// Only merge the system data source
						FactoryCore.AssetDataService.AssetDataSources.SystemAssetDataSource.MergeWith( dataSource, notifyColleague : false );
					else
						FactoryCore.Messenger.NotifyColleagues( "NewDataSourceAdded", FactoryCore.AssetDataService, dataSource );
				}

				ServerAssetDataAdapter serverAdapter = dataSource.DataAdapter as ServerAssetDataAdapter;
				if( serverAdapter != null )
				{
					// Stop if the caller requested to cancel
					Controller.CheckForInitializationCancellation();

					// Only perform this step on server adapters
					serverAdapter.DownloadIndexFiles( dataSource );
					if( AssetDataService.UseConnectorClasses )
					{
						// Stop if the caller requested to cancel
						Controller.CheckForInitializationCancellation();

						serverAdapter.DownloadConnectorClasses( Settings.ContentSettings.CurrentSettings.CloudConnectorClassesDir );
					}
				}

				// Stop if the caller requested to cancel
				Controller.CheckForInitializationCancellation();
				succeededDataSources.Add( dataSource );

				// Do not do any loading here UNLESS it is safe to do so on another thread and supports cancellation. 
			}

			private void InitializeCloudAssetChains( ServerAssetDataSource datasource )
			{
				foreach( Family family in datasource.RootCategory.AllContainingFamilies )
				{
					try
					{
						family.BuildReferencedFamilyList();
					}

					catch( InvalidOperationException )
					{
						// Suppress this while we use a prebuilt index
					}
				}
			}

			private void PostInitializeDataSource( ServerAssetDataSource dataSource )
			{
				// Stop if the caller requested to cancel
				Controller.CheckForInitializationCancellation();

				if( ( DataSourceType.DST_SYSTEM | DataSourceType.DST_SERVER_SYSTEM ).HasFlag( dataSource.DataSourceType ) )
				{
					// cloud asset merge should only complete after all cloud assets have been prefetched, 
					// so the merged category size can be used while initializing private and public categories.
					FactoryCore.Messenger.NotifyColleagues( "CloudAssetsMerged", FactoryCore.AssetDataService, FactoryCore.AssetDataService.AssetDataSources.SystemAssetDataSource );
				}
				else
				{
					FactoryCore.Messenger.NotifyColleagues( "NewDataSourceAdded", FactoryCore.AssetDataService, dataSource );
				}
			}

		}
	}
}
