using System.Windows;

namespace DCT
{
    /// <summary>
    /// The position of the pointer relative to an element (the GetPosition of a drag or mouse
    /// event).
    /// </summary>
    public delegate Point GetPositionDelegate(IInputElement relativeTo);
}
