/*
 * Icon kinds, matching image, text, video and link; None is the default.
 */
namespace DordaTra.LCC.App
{
    public enum IconCategory
    {
        None,
        Image,
        Text,
        Video,
        Link,
    }

}
