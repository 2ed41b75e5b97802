/*
 * Keeps one characteristics view model per simulation category and tracks which one is current,
 * selected through a localized category string. Setting CategoryType maps that string to a
 * SimulationCategory and resolves the current view model through LookupCategory. It then raises
 * change notices for the type and all five per-category properties. Each per-category getter runs
 * the same lookup, so reading them after a category change can replace the current view model with
 * a fresh clone. Load and the SimulationProperty constructor set the category first and only then
 * replace the current view model's Data.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Properties;
using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
	public class SimulationViewModel : ObservableObject
	{
		private ObservableCollection<CharacteristicsViewModel> m_Categories;

		private CharacteristicsViewModel m_currentSimulationViewModel;

		/// <summary>
		/// The parameterless constructor sets the same value again through the setter, which is
		/// what actually resolves a current view model.
		/// </summary>
		private string m_CategoryType = Resource.AssetProperties_Simulation_Category_Processor;

		private bool m_hasSimulationProperties;

		/// <summary>
		/// Localized names offered for selection. Only the parameterless constructor sorts this
		/// list; the other constructors keep this order.
		/// </summary>
		private readonly List<string> m_simulationCategories = new List<string> {
			Resource.AssetProperties_Simulation_Category_Buffer,
			Resource.AssetProperties_Simulation_Category_Operator,
			Resource.AssetProperties_Simulation_Category_Processor,
			Resource.AssetProperties_Simulation_Category_EndProduct,
			Resource.AssetProperties_Simulation_Category_Source
		};

		public SimulationViewModel(bool bShowSimulationPropertiesCB = true)
		{
			InitializeCategoryViewModels();
			// The current view model is still null here, so the lookup clones the Processor entry
			// from the list and makes the clone current.
			CategoryType = Resource.AssetProperties_Simulation_Category_Processor;
			ShowSimulationPropertiesCB = bShowSimulationPropertiesCB;
			HasSimulationProperties = false;
			// Sorting happens in place on the list that Categories exposes, using
			// culture-sensitive string comparison.
			m_simulationCategories.Sort();
		}

		public SimulationViewModel(SimulationProperty prop)
		{
			InitializeCategoryViewModels();

			// When there is no current category, the setter is never called, so
			// CurrentSimulationVieModel stays null and ShowSimulationPropertiesCB stays false.
			if (null != prop.CurrentCategory)
			{
				CategoryType = SimulationCategoryToString(prop.CurrentCategory.Category);
				ShowSimulationPropertiesCB = true;
				HasSimulationProperties = false;
				// The current view model receives a Clone of the category, not the instance held
				// by prop.
				m_currentSimulationViewModel.Data = prop.CurrentCategory.Clone();
			}
		}

		private string SimulationCategoryToString(SimulationCategory simCategory)
		{
			if (simCategory == SimulationCategory.Processor)
			{
				return Resource.AssetProperties_Simulation_Category_Processor;
			}

			if (simCategory == SimulationCategory.Source)
			{
				return Resource.AssetProperties_Simulation_Category_Source;
			}

			if (simCategory == SimulationCategory.Buffer)
			{
				return Resource.AssetProperties_Simulation_Category_Buffer;
			}

			if (simCategory == SimulationCategory.EndProduct)
			{
				return Resource.AssetProperties_Simulation_Category_EndProduct;
			}

			if (simCategory == SimulationCategory.Operator)
			{
				return Resource.AssetProperties_Simulation_Category_Operator;
			}

			// Any other category yields empty text, which StringToSimulationCategory maps back to
			// Undefined.
			return "";
		}

		/// <summary>
		/// The child view models and the current view model are shared with other by reference, not
		/// cloned. The category list is this instance's own unsorted default.
		/// </summary>
		public SimulationViewModel(SimulationViewModel other)
		{
			m_Categories = new ObservableCollection<CharacteristicsViewModel>();

			foreach(var child in other.CategoryViewModels)
			{
				CategoryViewModels.Add(child);
			}

			// Assigning the current view model before CategoryType lets the lookup find its data
			// already matching and keep it, instead of cloning a list entry.
			CurrentSimulationVieModel = other.CurrentSimulationVieModel;
			CategoryType = other.CategoryType;
			HasSimulationProperties = other.HasSimulationProperties;
		}

		private void InitializeCategoryViewModels()
		{
			// FirstOrDefault in LookupCategory takes the first entry whose Data.Category matches,
			// so this list supplies one entry per category, including Undefined for empty or
			// unknown names.
			m_Categories = new ObservableCollection<CharacteristicsViewModel>();

			CategoryViewModels.Add(new SourceCharacteristicsViewModel());
			CategoryViewModels.Add(new BufferCharacteristicsViewModel());			
			CategoryViewModels.Add(new ProcessorCharacteristicsViewModel());
			CategoryViewModels.Add(new OperatorCharacteristicsViewModel());
			CategoryViewModels.Add(new ProductCharacteristicsViewModel());
            CategoryViewModels.Add(new UndefinedCharacteristicsViewModel());
        }

        public CharacteristicsViewModel CurrentSimulationVieModel
		{
			get => m_currentSimulationViewModel;
			set => m_currentSimulationViewModel = value;
		}

		public ObservableCollection<CharacteristicsViewModel> CategoryViewModels => m_Categories;

		public string CategoryType
		{
			get => m_CategoryType;
			set
			{
				m_CategoryType = value;
				UpdateCurrentSimulationViewModel();
				OnCategoryChanged();
			}
		}

		public bool ShowSimulationPropertiesCB { get; set; }

		public bool HasSimulationProperties
		{
			get => m_hasSimulationProperties;
			set
			{
				m_hasSimulationProperties = value;
				OnPropertyChanged("HasSimulationProperties");
			}
		}

		public IList<string> Categories => m_simulationCategories;

		private void UpdateCurrentSimulationViewModel()
		{
			CurrentSimulationVieModel = LookupCategory(StringToSimulationCategory(m_CategoryType));
		}

		private void OnCategoryChanged()
		{			
			OnPropertyChanged("CategoryType");
			OnPropertyChanged("BufferCategoryViewModel");
			OnPropertyChanged("ProcessorCategoryViewModel");
			OnPropertyChanged("SourceCategoryViewModel");
			OnPropertyChanged("ProductCategoryViewModel");
			OnPropertyChanged("OperatorCategoryViewModel");
		}

		private SimulationCategory StringToSimulationCategory(string type)
		{
			if (type == Resource.AssetProperties_Simulation_Category_Processor)
			{
				return SimulationCategory.Processor;
			}

			if (type == Resource.AssetProperties_Simulation_Category_Source)
			{
				return SimulationCategory.Source;
			}

			if (type == Resource.AssetProperties_Simulation_Category_Buffer)
			{
				return SimulationCategory.Buffer;
			}

			if (type == Resource.AssetProperties_Simulation_Category_EndProduct)
			{
				return SimulationCategory.EndProduct;
			}

			if (type == Resource.AssetProperties_Simulation_Category_Operator)
			{
				return SimulationCategory.Operator;
			}

			// Null, empty and any unrecognized string all end in Undefined.
			if(string.IsNullOrEmpty(type))
			{
				return SimulationCategory.Undefined;
			}

			return SimulationCategory.Undefined;
		}

		private CharacteristicsViewModel LookupCategory(SimulationCategory type)
		{
			// The current view model is reused only when its data already belongs to the requested
			// category.
			if (null != CurrentSimulationVieModel && null != CurrentSimulationVieModel.Data && CurrentSimulationVieModel.Data.Category == type)
			{
				return CurrentSimulationVieModel;
			}
			else
			{			
				CharacteristicsViewModel viewModel = CategoryViewModels.FirstOrDefault(p => p.Data.Category == type);
				//Only update current VM with values that were previously kept in categoryType
				if(StringToSimulationCategory(CategoryType) == type)
				{
					CurrentSimulationVieModel = viewModel.Clone();
					return CurrentSimulationVieModel;
				}

				return viewModel;
			}
		}

		public ProcessorCharacteristicsViewModel ProcessorCategoryViewModel
		{
			get
			{
				return this.GetCategoryViewModel<ProcessorCharacteristicsViewModel>(SimulationCategory.Processor);
			}
		}

		public BufferCharacteristicsViewModel BufferCategoryViewModel
		{
			get
			{
				return this.GetCategoryViewModel<BufferCharacteristicsViewModel>(SimulationCategory.Buffer);
			}
		}

		public SourceCharacteristicsViewModel SourceCategoryViewModel
		{
			get
			{
				return this.GetCategoryViewModel<SourceCharacteristicsViewModel>(SimulationCategory.Source);
			}
		}

		public OperatorCharacteristicsViewModel OperatorCategoryViewModel
		{
			get
			{
				return this.GetCategoryViewModel<OperatorCharacteristicsViewModel>(SimulationCategory.Operator);
			}
		}

		public ProductCharacteristicsViewModel ProductCategoryViewModel
		{
			get
			{
				return this.GetCategoryViewModel<ProductCharacteristicsViewModel>(SimulationCategory.EndProduct);
			}
		}

		private T GetCategoryViewModel<T>(SimulationCategory category) where T : CharacteristicsViewModel
		{
			// The cast yields null if the resolved view model is not of type T.
			return LookupCategory(category) as T;
		}

		/// <summary>
		/// Null or empty names are ignored. Only the list entries are updated, so a current view
		/// model that is a clone keeps its old default name.
		/// </summary>
		public void SetCategoryDefaultName(string defaultName)
		{
			if(false == string.IsNullOrEmpty(defaultName))
			{
				foreach(CharacteristicsViewModel viewModel in CategoryViewModels)
				{
					viewModel.DefaultName = defaultName;
				}
			}
		}

		public void Load(Collection<CategoryProperty> categoryProperty)
		{
			// An empty collection changes nothing. Otherwise only the first element decides the
			// category.
			if(0 == categoryProperty.Count)
			{
				return;
			}

			if(categoryProperty.FirstOrDefault() is ProcessorCategoryProperty)
			{
				CategoryType = Resource.AssetProperties_Simulation_Category_Processor;
			}
			else if (categoryProperty.FirstOrDefault() is SourceCategoryProperty)
			{
				CategoryType = Resource.AssetProperties_Simulation_Category_Source;
			}
			else if (categoryProperty.FirstOrDefault() is BufferCategoryProperty)
			{
				CategoryType = Resource.AssetProperties_Simulation_Category_Buffer;
			}
			else if (categoryProperty.FirstOrDefault() is OperatorCategoryProperty)
			{
				CategoryType = Resource.AssetProperties_Simulation_Category_Operator;
			}
			else if (categoryProperty.FirstOrDefault() is EndProductCategoryProperty)
			{
				CategoryType = Resource.AssetProperties_Simulation_Category_EndProduct;
			}
			else
			{
				// Unrecognized property types select Undefined through the empty string.
				CategoryType = "";
			}

			// Unlike the SimulationProperty constructor, this stores the first element itself
			// rather than a clone.
			CurrentSimulationVieModel.Data = categoryProperty.FirstOrDefault();
		}
	}
}
