// Stand-in of the Windows Phone platform (not a phone): a popup is an element shown over the page while open.
using System;

namespace System.Windows.Controls.Primitives
{
    public class Popup : FrameworkElement
    {
        private UIElement _child;
        private bool _isOpen;

        public UIElement Child
        {
            get { return _child; }
            set
            {
                var old = _child as FrameworkElement;
                if (old != null)
                    old.Parent = null;
                _child = value;
                var element = value as FrameworkElement;
                if (element != null)
                    element.Parent = this;
            }
        }

        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                _isOpen = value;
            }
        }
    }
}
