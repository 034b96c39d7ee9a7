/*
 * Classification values for extracted features and their subtypes. Most of these enums list None
 * first, so a default value reads as None; StepType is the exception.
 */
namespace lornenor.FeatureEngine
{
    /// <summary>
    /// IFeatureBase exposes this value, but the extraction component sorts features by their
    /// concrete class rather than by it.
    /// </summary>
    public enum FeatureType
    {
        // Default (value-type, default(FeatureType) == None).
        None,
        FaceContour,
        Hole,
        Pocket,
        Slot,
        Step,
        Boss,
        Other
    }

    public enum FaceContourType
    {
        None,
        Planar,
        NonPlanar,
        PlanarWithFeatures,
        NonPlanarWithFeatures
    }

    public enum HoleType
    {
        // Default.
        None,
        straight,
        tapered,
        stepped,
        inclined,
        other
    }

    public enum HoleShape
    {
        // Default.
        None,
        Circular,
        Rectangular,
        Polygon,
        Freeform,
        Other
    }

    public enum PocketType
    {
        // Default.
        None,
        straight,
        tapered,
        step,
        inclined,
        other
    }

    public enum PocketBaseShape
    {
        // Default.
        None,
        Flat,
        Spherical,
        Other
    }

    public enum PocketShape
    {
        // Default.
        None,
        Circular,
        Rectangular,
        Polygon,
        FreeForm,
        Other
    }

    public enum SlotType
    {
        // Default.
        None,
        Straight,
        Irregular
    }

    public enum StepType
    {
        /// <summary>
        /// Other comes first here, so default(StepType), and any unset StepType field, is Other
        /// rather than None.
        /// </summary>
        Other,
        None
    }

    public enum BossType
    {
        // Default.
        None,
        straight,
        taperedDown,
        taperedUp,
        inclined,
        other
    }

    public enum BossShape
    {
        // Default.
        None,
        Circular,
        Polygonal,
        Other
    }
}
