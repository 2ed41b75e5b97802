/*
 * Shows a single shared annotation popup at the mouse position. The first call builds it with the
 * given timer settings; later calls clear its contents and update its timers, then refill the
 * title, the first-level properties and the cached second-level properties. HidePopup hides that
 * same instance and does nothing before the first show.
 */
using System.Windows;
using System.Windows.Forms;
using WelmeRen.Core.Wpf.Controls;

namespace WelmeRen.Core.Misc
{
    public static class AnnotationPopupUtil
    {
        private static AnnotationPopup s_popup = null;
        public static void ShowPopup(string title, System.Collections.ObjectModel.Collection<string> propNames, System.Collections.ObjectModel.Collection<string> propValues, System.Collections.ObjectModel.Collection<bool> propCheckMarkDowns, 
                                     System.Collections.ObjectModel.Collection<string> propNames2nd, System.Collections.ObjectModel.Collection<string> propValues2nd, bool bShow2nd, int showDelay, int show2ndDelay)
        {
            if ( s_popup == null)
            {
                s_popup = new AnnotationPopup( bShow2nd, showDelay, show2ndDelay );
            }
            else
            {
                s_popup.Clear();
                s_popup.UpdateShowTimers( bShow2nd, showDelay, show2ndDelay );
            }

            s_popup.Title = title;
            // Rows are paired by index and stop at the shortest collection, so 3 names, 3 values
            // and 2 flags add only 2 rows.
            for( int i = 0; i < propNames.Count && i < propValues.Count && i < propCheckMarkDowns.Count; ++i )
            {
                s_popup.AddProperty( propNames[ i ], propValues[ i ], propCheckMarkDowns[ i ] );
            }

            for( int i = 0; i < propNames2nd.Count && i < propValues2nd.Count; ++i )
            {
                s_popup.Cache2ndLevelProperty( propNames2nd[ i ], propValues2nd[ i ] );
            }

            s_popup.Show( Cursor.Position );
        }

        public static void HidePopup()
        {
            if ( s_popup == null )
            {
                return;
            }
            s_popup.Hide();
        }
    }
}
