/*
 * Declares a dashboard tile that supplies its view, refreshes it, reports an error state and
 * message, and raises ItemTapped with a string.
 */
using System;
using Xamarin.Forms;

namespace DashBoard
{
    public interface IDashBoardItem
    {
        Boolean HasError { get; }
        String ErrStr { get; }
        View GetView();
        void RefreshView();
        event Action<string> ItemTapped;
    }
}
