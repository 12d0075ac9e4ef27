/*
 * Image is pinned to 3, so value 2 has no name here.
 */
namespace CommonInterfaces.Modals
{
    public enum CustomMessageBoxSize
    {
        Small, Medium, Image = 3
    }
}
