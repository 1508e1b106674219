/*
 * Pairs an alert button's title with the handler run when it is pressed.
 */
using System;

namespace ZendaTra
{
    public class AlertButton
    {
        public AlertButton(string title, Action handler)
        {
            Title = title;
            Handler = handler;
        }

        public string Title { get; private set; }

        public Action Handler { get; private set; }
    }
}
