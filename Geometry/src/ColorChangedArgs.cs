/*
 * Event data for a picker's StateChanged event: a bag of public flags, text fields and object
 * slots that callers fill in after the parameterless constructor, leaving any unset flag false and
 * any unset reference null.
 */
using System;

namespace Geometry
{
    public class ColorChangedArgs : EventArgs
    {
        public bool ReplaceValue;
        public bool ForceUpdate;
        public bool NotifyParent;
        public bool UseAnimation;
        public bool SkipTransition;
        public string Text;
        public string Description;
        public bool IsRefresh;
        public bool IsPartial;
        public bool IsReset;
        public bool IsFinal;
        public Shape2 Source;
        public object Payload;
        public object OldValue;
        public string Label;
        public bool IsFromKeyboard;
        public bool IsDragging;
        public bool IsHovered;
        public bool IsSelected;

        public ColorChangedArgs()
        {
        }
    }
}
