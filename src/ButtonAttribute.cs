/*
 * Attribute for methods that carries a Mode, which is Allways when the constructor gets no
 * argument.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public class ButtonAttribute : Attribute
{
    public enum Mode {
        Allways,
        PlayOnly,
        EditorOnly
    }

    public Mode mode;

    public ButtonAttribute(Mode mode = Mode.Allways) {
        this.mode = mode;
    }
}
