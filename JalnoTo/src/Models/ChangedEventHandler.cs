/*
 * Declares the delegate type for change notifications, taking a sender and event args.
 */
using System;

namespace JalnoTo.Models
{
    public delegate void ChangedEventHandler(object sender, EventArgs e);
}
