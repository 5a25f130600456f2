/*
 * Option enums for runtime transform gizmos: space, pivot, center, scale mode, transform type, and
 * axis.
 */
namespace RuntimeGizmos
{
    public enum TransformSpace { Global, Local }
    public enum TransformPivot { Pivot, Center }
    public enum CenterType { All, Solo }
    public enum ScaleType { FromPoint, FromPointOffset }
    public enum TransformType { Move, Rotate, Scale, All }
    public enum Axis { None, X, Y, Z, Any }
}
