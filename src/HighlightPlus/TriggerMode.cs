namespace HighlightPlus {
    /// <summary>
    /// Implicit values run 0 to 2, so ColliderEventsOnlyOnThisObject is the value of any unassigned
    /// field of this type.
    /// </summary>
    public enum TriggerMode {
        /// <summary>
        /// Events are triggered to this object if it has a collider and/or a trigger object and there's an event on top of it
        /// </summary>
        ColliderEventsOnlyOnThisObject,
        /// <summary>
        /// Events are triggered to this object and its children if they have a collider and/or a trigger object, and there's an event on top of any of them
        /// </summary>
        RaycastOnThisObjectAndChildren,
        /// <summary>
        ///  Events are triggered to all objects in this volume
        /// </summary>
        Volume,
    }
}
