// Stands in for the CAD host's side of the core: the host application (stubs/Inventor) as the core
// reaches it - its documents, selection and highlighting, document locks and transactions. The
// stand-in host has no main window, no command line, no pointing device and no 3D display.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Inventor;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.Interfaces;
using Application = Inventor.Application;

namespace CadHost
{
    public class HostApplicationUtility : IHostApplicationUtility
    {
        private readonly Application m_application;
        private readonly HashSet<object> m_selection = new HashSet<object>();
        private readonly HashSet<object> m_highlights = new HashSet<object>();
        private string m_lockReason;

        public HostApplicationUtility(Application application)
        {
            m_application = application;
        }

        public IntPtr MainWindowHandle => IntPtr.Zero;

        /// <summary>The entities selected, in no order.</summary>
        public IEnumerable<object> Selection => m_selection;

        /// <summary>The instance keys highlighted, in no order.</summary>
        public IEnumerable<object> Highlights => m_highlights;

        public object ActiveDocumentEntity => m_application.ActiveDocument;

        public bool DisplayInCADSupported => false;

        public bool AnalyticsEnabled => false;

        public string ProductName => "CadHost";

        public bool CanModifyFactoryDataModel => true;

        public bool SupportSubLayout => true;

        public object FindExistingDocumentEntity(string filePath)
        {
            if (filePath == null)
                return m_application.ActiveDocument;
            string fullName = Path.GetFullPath(filePath);
            return m_application.Documents.Cast<Document>().FirstOrDefault(d => string.Equals(d.FullFileName, fullName, StringComparison.OrdinalIgnoreCase));
        }

        public object OpenDocumentEntity(string filePath)
        {
            return m_application.Documents.Open(filePath);
        }

        public bool CloseDocumentEntity(object documentEntity)
        {
            var document = documentEntity as Document;
            if (document == null)
                return false;
            document.Close();
            return true;
        }

        /// <summary>The stand-in host has none of the host's commands to run.</summary>
        public bool InvokeCommand(HostApplicationCommand command)
        {
            return false;
        }

        /// <summary>The stand-in host draws nothing, so there is no view to update.</summary>
        public void UpdateView()
        {
        }

        public object OpenLayoutFile(string layoutFilePath, bool bUpdateIfOpen)
        {
            return m_application.Documents.Open(layoutFilePath);
        }

        /// <summary>Writes the layout file (a copy of the template when one is given) and opens it as a factory layout.</summary>
        public object CreateLayoutFile(string filePath, string templateFilePath, bool bNewLayout)
        {
            if (!string.IsNullOrEmpty(templateFilePath))
                File.Copy(templateFilePath, filePath, true);
            else
                File.WriteAllBytes(filePath, new byte[0]);
            Document document = m_application.Documents.Open(filePath);
            new FactoryDocumentUtility().MarkDocumentAsFactoryDocument(document);
            return document;
        }

        public bool IsFactoryLayoutFile(object documentEntity)
        {
            return documentEntity is Document document && LayoutStore.Model(document) != null;
        }

        public string GetSubLayoutLocalFilePath(object parentDocumentEntity, object subLayoutNativeObject)
        {
            var entity = (LayoutEntity)subLayoutNativeObject;
            FactorySublayoutInstanceModel sublayout = LayoutStore.Model(entity.Document)?.GetLayoutModel()?.SublayoutInstanceList.FirstOrDefault(s => s.EntityId == entity.EntityId);
            return sublayout?.GetSublayoutFullPath(((Document)parentDocumentEntity).FullFileName);
        }

        /// <summary>The host's handle of an entity is its key.</summary>
        public object GetAssetInstanceKey(object nativeObject)
        {
            return nativeObject;
        }

        public void Select(object instanceKey)
        {
            m_selection.Add(instanceKey);
        }

        public void Select(IEnumerable<object> entities)
        {
            m_selection.UnionWith(entities);
        }

        public void ClearSelections()
        {
            m_selection.Clear();
        }

        public void Highlight(object instanceKey)
        {
            m_highlights.Add(instanceKey);
        }

        public void RemoveHighlight(object instanceKey)
        {
            m_highlights.Remove(instanceKey);
        }

        public void ClearHighlights()
        {
            m_highlights.Clear();
        }

        /// <summary>With no pointing device there is no distance to measure: the measure ends as invalid.</summary>
        public void MeasurePropertyDistance(ICommandCallbacks ICmdCallback)
        {
            ICmdCallback.Done(ICmdCallback.InvalidResult);
        }

        public void CancelMeasureProperty()
        {
        }

        public bool IsActiveDocumentModifiable()
        {
            return m_application.ActiveDocument != null && m_lockReason == null;
        }

        /// <summary>The stand-in host has no vault add-in.</summary>
        public bool CanVaultCommandBeExecuted()
        {
            return false;
        }

        /// <summary>While the lock is held the active document is not modifiable by others.</summary>
        public IDisposable LockActiveDocument(string reason)
        {
            string previous = m_lockReason;
            m_lockReason = reason;
            return new Scope(() => m_lockReason = previous);
        }

        /// <summary>Changes are written as they are made, so a transaction has nothing to hold back.</summary>
        public ITransactionWrapper StartTransaction(object nativeObject, string reason)
        {
            return new Scope(null);
        }

        /// <summary>The stand-in host has no property palette.</summary>
        public void RefreshPropertyPalette()
        {
        }

        public void AssetPropertyDoHelp()
        {
            WelmeRen.FactoryHost.Host.PAViewHandler?.ShowHelpFunc?.Invoke("AssetProperty");
        }

        public void PalettesBrowserDoHelp()
        {
            WelmeRen.FactoryHost.Host.PAViewHandler?.ShowHelpFunc?.Invoke("PalettesBrowser");
        }

        /// <summary>The layout's layers named by the instance and by the instances nested in it (its ChildIDs).</summary>
        public IList<FactoryLayerModel> GetAllLayers(object instanceObject)
        {
            var entity = (LayoutEntity)instanceObject;
            FactoryLayoutModel layout = LayoutStore.Model(entity.Document)?.GetLayoutModel();
            FactoryAssetInstanceModel instance = layout?.AssetInstanceList.FirstOrDefault(i => i.EntityId == entity.EntityId);
            if (instance == null)
                return new List<FactoryLayerModel>();
            var ids = new HashSet<string>(instance.ChildIDs ?? new List<string>()) { instance.EntityId };
            var names = new HashSet<string>(layout.AssetInstanceList.Where(i => ids.Contains(i.EntityId)).Select(i => i.LayerName));
            return layout.FactoryLayerList.Where(l => names.Contains(l.Name)).Select(l => new FactoryLayerModel(l)).ToList();
        }

        public void ShowModalWindow(Window dialog)
        {
            dialog.ShowDialog();
        }

        /// <summary>The stand-in host offers no editor of its own; the core's editor is used.</summary>
        public UIElement CustomAssetEditor(IList<FactoryAssetInstanceModel> assets)
        {
            return null;
        }

        private sealed class Scope : ITransactionWrapper
        {
            private readonly Action m_end;

            public Scope(Action end)
            {
                m_end = end;
            }

            public void Commit()
            {
            }

            public void Dispose()
            {
                m_end?.Invoke();
            }
        }
    }
}
