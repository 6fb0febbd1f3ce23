namespace Jewels
{
    /// <summary>
    /// Fired by a menu item when the player changes its value; check boxes pass 0 or 1, sliders
    /// their value and selectors the index of the chosen entry.
    /// </summary>
    public delegate void ValueChangedEvent(string caption, string id, float newValue);
}
