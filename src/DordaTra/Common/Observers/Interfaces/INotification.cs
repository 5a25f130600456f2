namespace DordaTra.Common.Observers.Interfaces
{
    public interface INotification
    {
        /// <summary>
        /// Read-Only notification name attribute name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Unlike the read-only Name, Type is settable, so it can change after creation.
        /// </summary>
        string Type { get; set; }

        /// <summary>
        /// Returns the string representation of the Notification object.
        /// </summary>
        /// <returns>string representation</returns>
        string ToString();
    }

}
