/*
 * Runs a command attached in XAML when a FrameworkElement raises Loaded, passing the element's
 * attached CommandParameter value. Setting the Command property hooks the element's Loaded event
 * and records the element under that command in one static map; clearing or replacing the command
 * undoes both. The map holds commands and elements only through weak references and drops
 * collected entries on every lookup, so a registration does not keep a view or command alive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace TellaVio.HandheldSync.Libs
{
    public static class FrameworkElementLoadedExtension
    {
        /// <summary>
        /// One map for all elements: each key is a command, and each value is the list of elements
        /// currently bound to that command.
        /// </summary>
        private static readonly CommandToFrameworkElementsMap s_commandToFrameworkElementsMap = new CommandToFrameworkElementsMap();
        /// <summary>
        /// Registered with OnCommandChanged, so setting, binding or clearing the command keeps the
        /// Loaded subscription and the map in step.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(FrameworkElementLoadedExtension), new PropertyMetadata(new PropertyChangedCallback(OnCommandChanged)));
        public static ICommand GetCommand(FrameworkElement element)
        {
            return (ICommand)element.GetValue(CommandProperty);
        }

        public static void SetCommand(FrameworkElement element, ICommand value)
        {
            element.SetValue(CommandProperty, value);
        }

        private static void OnCommandChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var element = obj as FrameworkElement;
            if (element == null)
                throw new ArgumentException("You must set the Command attached property on an element that derives from FrameworkElement.");

            // The old command is unhooked before the new one is hooked, so replacing a command
            // leaves exactly one Loaded subscription and the command runs once per load.
            var oldCommand = e.OldValue as ICommand;
            if(oldCommand != null)
            {
                s_commandToFrameworkElementsMap.RemoveFrameworkElementFromMap(element, oldCommand);
                oldCommand.CanExecuteChanged -= OnCommandCanExecuteChanged;
                element.Loaded -= OnFrameworkElementLoaded;
            }

            var newCommand = e.NewValue as ICommand;
            if(newCommand != null)
            {
                s_commandToFrameworkElementsMap.AddFrameworkElementToMap(element, newCommand);
                newCommand.CanExecuteChanged += OnCommandCanExecuteChanged;
                element.Loaded += OnFrameworkElementLoaded;
            }
        }

        private static void OnCommandCanExecuteChanged(object sender, EventArgs e)
        {
            var command = sender as ICommand;
            if(command != null && s_commandToFrameworkElementsMap.ContainsCommand(command))
            {
                s_commandToFrameworkElementsMap.ForEachFrameworkElement(command, element =>
                {
                    var param = GetCommandParameter(element);
                });
            }
        }

        private static void OnFrameworkElementLoaded(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            // The command and parameter are read when Loaded fires, so the current values are used
            // rather than those present when the command was first set. A null command is skipped.
            var command = GetCommand(element);
            var param = GetCommandParameter(element);
            if (command != null)
            {
                command.Execute(param);
            }
        }

        /// <summary>
        /// Changing the parameter executes nothing; the value is only read later by
        /// OnFrameworkElementLoaded.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(FrameworkElementLoadedExtension), new PropertyMetadata(new PropertyChangedCallback(OnCommandParameterChanged)));
        public static object GetCommandParameter(FrameworkElement obj)
        {
            return obj.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(FrameworkElement obj, object value)
        {
            obj.SetValue(CommandParameterProperty, value);
        }

        private static void OnCommandParameterChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var element = obj as FrameworkElement;
            if (element == null)
                throw new ArgumentException("You must set the CommandParameter attached property on an element that derives from FrameworkElement.");

            var command = GetCommand(element);
            if (command == null)
            {
                return;
            }

            var param = GetCommandParameter(element);
        }
    }


    /// <summary>
    /// Lookup compares WeakReference targets by reference, so two distinct command instances with
    /// equal state get separate entries.
    /// </summary>
    internal class CommandToFrameworkElementsMap
    {
        private readonly Dictionary<WeakReference, List<WeakReference>> _map = new Dictionary<WeakReference, List<WeakReference>>();

        /// <summary>
        /// Adding the same element twice stores two references, and RemoveFrameworkElementFromMap
        /// drops only one per call, so adds and removes must pair up.
        /// </summary>
        internal void AddFrameworkElementToMap(FrameworkElement btn, ICommand cmd)
        {
            if (ContainsCommand(cmd) == false)
            {
                _map.Add(new WeakReference(cmd), new List<WeakReference>());
            }

            GetFrameworkElementsFromCommand(cmd).Add(new WeakReference(btn));
        }

        internal bool ContainsCommand(ICommand cmd)
        {
            return GetFrameworkElementsFromCommand(cmd) != null;
        }

        /// <summary>
        /// Requires cmd to be in the map, which callers check with ContainsCommand, because btns is
        /// null for an unknown command. The loop walks backwards and skips elements that have
        /// already been collected.
        /// </summary>
        internal void ForEachFrameworkElement(ICommand cmd, Action<FrameworkElement> callback)
        {
            var btns = GetFrameworkElementsFromCommand(cmd);
            for (var i = btns.Count - 1; i > -1; i--)
            {
                var reference = btns[i];
                var btn = reference.Target as FrameworkElement;
                if (btn != null)
                {
                    callback(btn);
                }
            }

        }

        internal void RemoveFrameworkElementFromMap(FrameworkElement btn, ICommand cmd)
        {
            var btns = GetFrameworkElementsFromCommand(cmd);
            if (btns == null)
            {
                return;
            }

            // Scans from the end and removes at most one matching reference, the one added most
            // recently.
            for (var i = btns.Count - 1; i > -1; i--)
            {
                if (btns[i].Target != btn)
                {
                    continue;
                }

                btns.RemoveAt(i);
                return;
            }
        }

        /// <summary>
        /// Prunes first so a dead key is never matched, then scans every entry linearly. Returns
        /// null when no live key targets cmd.
        /// </summary>
        private List<WeakReference> GetFrameworkElementsFromCommand(ICommand cmd)
        {
            Prune();
            return _map.FirstOrDefault(entry => entry.Key.Target == cmd).Value;
        }

        private void Prune()
        {
            // The keys are copied to a list because removing from a Dictionary while enumerating
            // its Keys throws.
            var deadKeys = _map.Keys.ToList();
            for (var i = deadKeys.Count - 1; i > -1; i--)
            {
                var key = deadKeys[i];
                if (key.IsAlive == false)
                {
                    _map.Remove(key);
                    continue;
                }

                var list = _map[key];
                // For a live command, only the collected element references are removed. A command
                // whose list becomes empty stays in the map until the command itself is collected.
                for (int j = list.Count - 1; j > -1; j--)
                {
                    var button = list[j];
                    if (button.IsAlive == false)
                    {
                        list.RemoveAt(j);
                    }
                }
            }
        }
    }
}
