/*
 * Provides attached properties that turn a ListBox or Xceed DataGridControl into a drag source or
 * drop target for images. When a pressed control has an item under the pointer, it records the
 * control and the item type in static fields and starts the drag. The drop handlers read those
 * fields back and decide what moves. A drop between finger list boxes moves an Image if a
 * subscriber allows it. A drop from the grid, or onto the grid, is handed to subscribers through
 * events. Only one drag is tracked at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Xceed.Wpf.DataGrid;
using System.Windows.Media.Animation;

namespace SyraRia.FPR
{
    /// <summary>
    /// Stateless apart from the static drag fields, so one set of handlers serves every control
    /// that opts in.
    /// </summary>
    class DragAndDrop
    {
        /// <summary>
        /// Attached bool, false by default; the change callback wires or unwires the mouse-down
        /// handler that starts drags.
        /// </summary>
        public static readonly DependencyProperty DragEnabledProperty =
            DependencyProperty.RegisterAttached("DragEnabled", typeof(bool), typeof(DragAndDrop),
            new FrameworkPropertyMetadata(OnDragEnabledChanged));

        /// <summary>
        /// Attached bool, false by default; the change callback sets AllowDrop and wires or unwires
        /// the Drop handler.
        /// </summary>
        public static readonly DependencyProperty DropEnabledProperty =
            DependencyProperty.RegisterAttached("DropEnabled", typeof(bool), typeof(DragAndDrop),
            new FrameworkPropertyMetadata(OnDropEnabledChanged));

        /// <summary>
        /// Set on every left-button press of a drag-enabled control, even when no item is hit. It
        /// is read by whichever control receives the drop.
        /// </summary>
        public static object DragSource;

        /// <summary>
        /// Runtime type of the dragged item, used as the data format key in GetData. It is left
        /// unchanged when a press hits no item.
        /// </summary>
        public static Type DragType;  

        /// <summary>
        /// The subscriber's out flags decide the move: fbAddFingerEnabled allows the transfer, and
        /// fbClearFinger empties the target list first. The Boolean return value is not read by the
        /// drop code.
        /// </summary>
        public delegate Boolean RemoveFromFingerFunctionHandle(string strFileURL, 
            string strAddToFinger, 
            string strRemoveFromFinger, 
            out Boolean fbAddFingerEnabled, 
            out Boolean fbClearFinger);
        public delegate void RemoveFromFingerGUIHandle(string strAddToFinger, string strRemoveFromFinger);
        public delegate void RemoveFromDGHandle(string fileURL, string strRemoveFromFinger);
        public delegate void AddToDGHandle(string fileURL, string strAddToFinger);

        /// <summary>
        /// These events are invoked directly with no null check. With no subscriber the call throws
        /// NullReferenceException, which the surrounding empty catch swallows.
        /// </summary>
        public static event RemoveFromFingerFunctionHandle RemoveFromFingerFunction;
        public static event RemoveFromFingerGUIHandle RemoveFromFingerGUI;
        public static event RemoveFromDGHandle RemoveFromDG;
        public static event AddToDGHandle AddToDG;

        /// <summary>
        /// Maps a point in the control's coordinates to the data item whose container lies under
        /// it, or null when the point is on no item or the control type is unsupported.
        /// </summary>
        static object GetObjectDataFromPoint(object source, Point point)
        {
            // Matches the exact runtime type name, so subclasses of ListBox or DataGridControl
            // fall to the default case and yield null.
            switch (source.GetType().Name)
            {
                case "ListBox":
                    UIElement element = (source as ListBox).InputHitTest(point) as UIElement;
                    object obj = null;

                    if (element != null)
                    {
                        // Walk up the visual tree until we get the ListBox
                        while ((obj = (source as ListBox).ItemContainerGenerator.ItemFromContainer(element))
                            == DependencyProperty.UnsetValue)
                        {
                            element = VisualTreeHelper.GetParent(element) as UIElement;
                            // Reaching the ListBox itself means the hit was on empty space or
                            // chrome rather than an item.
                            if (element == (source as ListBox))
                                return null;
                        }

                        if (obj != DependencyProperty.UnsetValue)
                            return obj;
                    }
                    break;

                case "DataGridControl":
                    element = (source as DataGridControl).InputHitTest(point) as UIElement;

                    if (element != null)
                    {
                        // Walk up the visual tree until we get the DataGridControl
                        while ((obj = (source as DataGridControl).GetItemFromContainer(element))
                            == DependencyProperty.UnsetValue)
                        {
                            element = VisualTreeHelper.GetParent(element) as UIElement;
                            if (element == (source as DataGridControl))
                                return null;
                        }

                        if (obj != DependencyProperty.UnsetValue)
                            return obj;
                    }
                    break;

                default: return null;
            }
            return null;
        }

        public static void SetDragEnabled(DependencyObject element, Boolean value)
        {
            element.SetValue(DragEnabledProperty, value);
        }

        public static Boolean GetDragEnabled(DependencyObject element)
        {
            return (Boolean)element.GetValue(DragEnabledProperty);
        }

        /// <summary>
        /// Fires only when the effective value changes. Setting true twice therefore adds one
        /// handler, and false removes it.
        /// </summary>
        public static void OnDragEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if ((Boolean)args.NewValue == true)
            {
                switch (obj.GetType().Name)
                {
                    case "ListBox":
                        ListBox listbox = obj as ListBox;
                        // Preview (tunnelling) event, so the drag starts before the list's own
                        // click handling.
                        listbox.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(listbox_PreviewMouseLeftButtonDown);
                        break;

                    case "DataGridControl":
                        DataGridControl datagrid = obj as DataGridControl;
                        datagrid.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(datagrid_PreviewMouseLeftButtonDown);
                        break;

                    default: return;
                }
            }
            if ((Boolean)args.NewValue == false)
            {
                switch (obj.GetType().Name)
                {
                    case "ListBox":
                        ListBox listbox = obj as ListBox;
                        listbox.PreviewMouseLeftButtonDown -= listbox_PreviewMouseLeftButtonDown;
                        break;

                    case "DataGridControl":
                        DataGridControl datagrid = obj as DataGridControl;
                        datagrid.PreviewMouseLeftButtonDown -= datagrid_PreviewMouseLeftButtonDown;
                        break;

                    default: return;
                }
            }
        }

        public static void SetDropEnabled(DependencyObject element, Boolean value)
        {
            element.SetValue(DropEnabledProperty, value);
        }

        public static Boolean GetDropEnabled(DependencyObject element)
        {
            return (Boolean)element.GetValue(DropEnabledProperty);
        }

        /// <summary>
        /// Mirrors OnDragEnabledChanged. AllowDrop must be true or WPF raises no Drop event on the
        /// control.
        /// </summary>
        public static void OnDropEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if ((Boolean)args.NewValue == true)
            {
                switch (obj.GetType().Name)
                {
                    case "ListBox":
                        ListBox listbox = obj as ListBox;
                        listbox.AllowDrop = true;
                        listbox.Drop += new DragEventHandler(listbox_Drop);
                        break;

                    case "DataGridControl":
                        DataGridControl datagrid = obj as DataGridControl;
                        datagrid.AllowDrop = true;
                        datagrid.Drop += new DragEventHandler(datagrid_Drop);
                        break;

                    default: return;
                }
            }
            if ((Boolean)args.NewValue == false)
            {
                switch (obj.GetType().Name)
                {
                    case "ListBox":
                        ListBox listbox = obj as ListBox;
                        listbox.AllowDrop = false;
                        listbox.Drop -= listbox_Drop;
                        break;

                    case "DataGridControl":
                        DataGridControl datagrid = obj as DataGridControl;
                        datagrid.AllowDrop = false;
                        datagrid.Drop -= datagrid_Drop;
                        break;

                    default: return;
                }
            }
        }

        /// <summary>
        /// Drop onto a finger ListBox. The branch taken depends on the kind of control the drag
        /// started from.
        /// </summary>
        static void listbox_Drop(object sender, DragEventArgs e)
        {
            if (DragSource == null || DragType == null)
                return;

            // Fetches the payload using the type recorded at drag start. For a list-to-list drag
            // this is an Image; for a grid drag it is a QLImageForDG.
            object data = e.Data.GetData(DragType);

            switch (DragSource.GetType().Name)
            {
                case "ListBox":
                    try
                    {
                        // Type.IsVisible is the reflection flag for a type visible outside its
                        // assembly, not on-screen visibility. When it is false, the list-to-list
                        // branch does nothing.
                        if (DragType.IsVisible)
                        {
                            // check if the finger listbox already holds its maximum number of images
                            int intNumOfImgInFinger = (sender as ListBox).Items.Count;
                            string strAddToFinger = (sender as ListBox).Name;
                            SyraRia.OAE.Domain.eFingerType FingerTypeTemp = SyraRia.OAE.Domain.eFingerType.NONE;
                            // The target's Name sets both the finger type and its capacity.
                            // Targets 1, 5, 6 and 10 hold at most 2 images and the others at most
                            // 4. For example, BtnFinger2 with 4 items returns at once, while with
                            // 3 the drop goes on. An unknown name rejects the drop.
                            switch (strAddToFinger)
                            {
                                case "BtnFinger1":
                                    FingerTypeTemp = SyraRia.OAE.Domain.eFingerType.LEFT_THUMB;
                                    if (intNumOfImgInFinger >= 2)
                                        return;
                                    break;
                                case "BtnFinger2":
                                    FingerTypeTemp = SyraRia.OAE.Domain.eFingerType.LEFT_INDEX_FINGER;
                                    if (intNumOfImgInFinger >= 4)
                                        return;
                                    break;
                                case "BtnFinger3":
                                    FingerTypeTemp = SyraRia.OAE.Domain.eFingerType.LEFT_MIDDLE_FINGER;
                                    if (intNumOfImgInFinger >= 4)
                                        return;
                                    break;
                                case "BtnFinger4":
                                    FingerTypeTemp = SyraRia.OAE.Domain.eFingerType.LEFT_RING_FINGER;
                                    if (intNumOfImgInFinger >= 4)
                                        return;
                                    break;
                                case "BtnFinger5":
                                    FingerTypeTemp = SyraRia.OAE.Domain.eFingerType.LEFT_LITTLE_FINGER;
                                    if (intNumOfImgInFinger >= 2)
                                        return;
                                    break;
                                case "BtnFinger6":
                                    FingerTypeTemp = SyraRia.OAE.Domain.eFingerType.RIGHT_THUMB;
                                    if (intNumOfImgInFinger >= 2)
                                        return;
                                    break;
                                case "BtnFinger7":
                                    FingerTypeTemp = SyraRia.OAE.Domain.eFingerType.RIGHT_INDEX_FINGER;
                                    if (intNumOfImgInFinger >= 4)
                                        return;
                                    break;
                                case "BtnFinger8":
                                    FingerTypeTemp = SyraRia.OAE.Domain.eFingerType.RIGHT_MIDDLE_FINGER;
                                    if (intNumOfImgInFinger >= 4)
                                        return;
                                    break;
                                case "BtnFinger9":
                                    FingerTypeTemp = SyraRia.OAE.Domain.eFingerType.RIGHT_RING_FINGER;
                                    if (intNumOfImgInFinger >= 4)
                                        return;
                                    break;
                                case "BtnFinger10":
                                    FingerTypeTemp = SyraRia.OAE.Domain.eFingerType.RIGHT_LITTLE_FINGER;
                                    if (intNumOfImgInFinger >= 2)
                                        return;
                                    break;
                                default: 
                                    FingerTypeTemp = SyraRia.OAE.Domain.eFingerType.NONE;
                                    return;
                            }
                            // Dropping back onto the list the drag came from is ignored.
                            string strRemoveFromFinger = (DragSource as ListBox).Name;
                            if (strRemoveFromFinger == strAddToFinger)
                                return;
                            Boolean fbAddFingerEnabled = false;
                            Boolean fbClearFinger = false;
                            // The Image's Tag is passed as a string along with both list names.
                            // The subscriber returns its decision through the out flags.
                            DragAndDrop.RemoveFromFingerFunction((data as Image).Tag.ToString(), 
                                strAddToFinger, strRemoveFromFinger, out fbAddFingerEnabled, out fbClearFinger );
                            if (fbAddFingerEnabled)
                            {
                                (DragSource as ListBox).Items.Remove(data);
                                ((data as Image).ContextMenu.Items.GetItemAt(0) as MenuItem).Name = FingerTypeTemp.ToString();
                                // When fbClearFinger is set, the target's existing images are
                                // discarded before the dropped one is added, so the target ends
                                // with one item.
                                if (fbClearFinger)
                                    (sender as ListBox).Items.Clear();
                                (sender as ListBox).Items.Add(data);
                                // Raised only after the item has moved, so the subscriber sees the
                                // final contents of both lists.
                                DragAndDrop.RemoveFromFingerGUI(strAddToFinger, strRemoveFromFinger);
                            }
                        }
                    }
                    catch(Exception)
                    {
                    }
                    break;

                // Grid-to-finger drop. It applies the same per-finger capacity rules as the list
                // branch but does not touch either control itself. The move is left to the
                // RemoveFromDG subscriber.
                case "DataGridControl":
                    try
                    {
                        // check if the finger listbox already holds its maximum number of images
                        int intNumOfImgInFinger = (sender as ListBox).Items.Count;
                        string strAddToFinger = (sender as ListBox).Name;

                        switch (strAddToFinger)
                        {
                            case "BtnFinger1":
                                if (intNumOfImgInFinger >= 2)
                                    return;
                                break;
                            case "BtnFinger2":
                                if (intNumOfImgInFinger >= 4)
                                    return;
                                break;
                            case "BtnFinger3":
                                if (intNumOfImgInFinger >= 4)
                                    return;
                                break;
                            case "BtnFinger4":
                                if (intNumOfImgInFinger >= 4)
                                    return;
                                break;
                            case "BtnFinger5":
                                if (intNumOfImgInFinger >= 2)
                                    return;
                                break;
                            case "BtnFinger6":
                                if (intNumOfImgInFinger >= 2)
                                    return;
                                break;
                            case "BtnFinger7":
                                if (intNumOfImgInFinger >= 4)
                                    return;
                                break;
                            case "BtnFinger8":
                                if (intNumOfImgInFinger >= 4)
                                    return;
                                break;
                            case "BtnFinger9":
                                if (intNumOfImgInFinger >= 4)
                                    return;
                                break;
                            case "BtnFinger10":
                                if (intNumOfImgInFinger >= 2)
                                    return;
                                break;
                            default:
                                return;
                        }
                        // A hard cast; a payload of any other type throws here and is swallowed by
                        // the empty catch.
                        QLImageForDG DataGridImg = (QLImageForDG)data;
                        DragAndDrop.RemoveFromDG(DataGridImg.strUri, strAddToFinger);
                    }
                    catch (Exception)
                    {
                    }
                    break;
            }
        }

        /// <summary>
        /// Drop onto the grid, which takes no capacity limit. The Image is taken out of its source
        /// finger list, and subscribers are told its Tag and the list it left.
        /// </summary>
        static void datagrid_Drop(object sender, DragEventArgs e)
        {
            if (DragSource == null || DragType == null)
                return;

            object data = e.Data.GetData(DragType);
            try
            {
                if (DragType.IsVisible)
                {
                    (DragSource as ListBox).Items.Remove(data);
                }
                // When the drag started on a grid, DragSource as ListBox is null, so this throws
                // and the drop ends silently.
                string strRemoveFromFinger = (DragSource as ListBox).Name;
                DragAndDrop.AddToDG((data as Image).Tag.ToString(), strRemoveFromFinger);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Records this list as the drag source and starts a Copy drag for the item under the
        /// pointer. Presses on empty space start nothing.
        /// </summary>
        static void listbox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragSource = sender;
            object data = GetObjectDataFromPoint(DragSource, e.GetPosition(sender as ListBox));
            if (data != null)
            {
                DragType = data.GetType();
                // DoDragDrop blocks until the drag ends, so the Drop handlers run while this call
                // is still on the stack and DragSource still holds this sender.
                DragDrop.DoDragDrop(sender as ListBox, data, DragDropEffects.Copy);
            }

        }

        /// <summary>
        /// Grid twin of listbox_PreviewMouseLeftButtonDown; the pointer position is taken relative
        /// to the grid.
        /// </summary>
        static void datagrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragSource = sender;
            object data = GetObjectDataFromPoint(DragSource, e.GetPosition(sender as DataGridControl));
            if (data != null)
            {
                DragType = data.GetType();
                DragDrop.DoDragDrop(sender as DataGridControl, data, DragDropEffects.Copy);
            }

        }
    }
}
