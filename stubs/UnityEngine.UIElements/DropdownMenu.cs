// Stand-in for UnityEngine.UIElements.DropdownMenu (the menu of a toolbar menu button): named actions
// appended with a status callback; MenuItems lists them and Execute runs one.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class DropdownMenuItem { }

    public class DropdownMenuAction : DropdownMenuItem
    {
        [Flags]
        public enum Status
        {
            None = 0,
            Normal = 1,
            Disabled = 2,
            Checked = 4,
            Hidden = 8
        }

        readonly Action<DropdownMenuAction> action;
        readonly Func<DropdownMenuAction, Status> statusCallback;

        public DropdownMenuAction(string actionName, Action<DropdownMenuAction> actionCallback, Func<DropdownMenuAction, Status> actionStatusCallback, object userData = null)
        {
            name = actionName;
            action = actionCallback;
            statusCallback = actionStatusCallback;
            this.userData = userData;
        }

        public string name { get; }
        public object userData { get; }
        /// <summary>
        /// The status is asked of the callback each time it is read, and is Normal when there is no
        /// callback; in Unity the status is a stored value that UpdateActionStatus refreshes.
        /// </summary>
        public Status status => statusCallback == null ? Status.Normal : statusCallback(this);

        public static Status AlwaysEnabled(DropdownMenuAction a) => Status.Normal;

        /// <summary>Runs the action when its status is neither disabled nor hidden.</summary>
        public void Execute()
        {
            if ((status & (Status.Disabled | Status.Hidden)) == 0) action?.Invoke(this);
        }
    }

    public class DropdownMenu
    {
        readonly List<DropdownMenuItem> items = new List<DropdownMenuItem>();

        public List<DropdownMenuItem> MenuItems() => items;

        public void AppendAction(string actionName, Action<DropdownMenuAction> action, Func<DropdownMenuAction, DropdownMenuAction.Status> actionStatusCallback, object userData = null)
        {
            items.Add(new DropdownMenuAction(actionName, action, actionStatusCallback, userData));
        }
    }
}
