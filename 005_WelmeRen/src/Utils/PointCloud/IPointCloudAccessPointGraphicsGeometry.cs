using System.Drawing;

namespace WelmeRen.Utils.PointCloud
{
    /// <summary>
    /// Render geometry class for use in Factory code
    /// as a quasi-abstract class acceptable by overload function signature.
    /// </summary>
    public interface IPointCloudAccessPointGraphicsGeometryRender
    {
        /// <summary>
        /// Returns the native color formatted for the target DB.
        /// </summary>
        /// <param name="color">The color.</param>
        object ConvertColor(Color color);

        /// <summary>
        /// Draws a mesh/triangle surface from the target software.
        /// </summary>
        /// <param name="renderMesh">The render mesh.</param>
        /// <param name="color">The color.</param>
        /// <param name="dAlpha">The alpha.</param>
        void DrawMesh(object renderMesh, object color, double dAlpha = 1.0);

        /// <summary>
        /// Calculates the size to draw but polar orientation relative to the target viewport/view.
        /// </summary>
        /// <param name="label">The label.</param>
        Size CalculateTextExtent(string label);

        /// <summary>
        /// Draws text in the target software.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="color">The color.</param>
        /// <param name="dxCenter">The dx center.</param>
        /// <param name="dyCenter">The dy center.</param>
        void DrawText(string label, object color, double dxCenter = 0, double dyCenter = 0);
    }

    /// <summary>
    /// Render picking class for use in Factory code
    /// as a quasi-abstract class acceptable by overload function signature.
    /// </summary>
    public interface IPointCloudAccessPointGraphicsGeometryPicker
    {
        /// <summary>
        /// Does a proximity based pick on a line defined by the target software.
        /// </summary>
        /// <param name="pickMesh">The pick mesh.</param>
        /// <param name="pickPoint">The pick point.</param>
        bool PickInMesh(object pickMesh, object pickPoint);
    }
}
