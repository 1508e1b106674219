using System;

namespace ZendaTra
{
    /// <summary>
    /// A native alert box. Here Show prints the title, message and buttons and makes the alert
    /// current, so the start can press a button (Alert.current.PositiveButton.Handler()).
    /// </summary>
    public class Alert
    {
        public static Alert current;

        public string Title { get; private set; }
        public string Message { get; private set; }
        public AlertButton PositiveButton { get; private set; }
        public AlertButton NegativeButton { get; private set; }

        public Alert(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public Alert SetPositiveButton(string title, Action handler)
        {
            PositiveButton = new AlertButton(title, handler);
            return this;
        }

        public Alert SetNegativeButton(string title, Action handler)
        {
            NegativeButton = new AlertButton(title, handler);
            return this;
        }

        public void Show()
        {
            current = this;
            D.Log("Alert:", Title, "-", Message, Label(PositiveButton), Label(NegativeButton));
        }

        private static string Label(AlertButton button)
        {
            return button != null ? "[" + button.Title + "]" : "";
        }
    }
}
