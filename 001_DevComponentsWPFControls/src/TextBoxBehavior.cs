/*
 * Attached properties that extend a TextBox in three ways: pushing the Text binding to its source
 * when Enter is pressed, rebuilding the Text binding with a given StringFormat, and type-ahead
 * auto-completion from a list of values. Each property works through its change callback, which
 * subscribes handlers or rebuilds bindings on the target. For auto-completion, the callback swaps
 * the stored list for a private helper object that owns the TextChanged subscription. That helper
 * keeps its own selection and reentrancy state per TextBox.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using DevComponents.WPF.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Provides attached properties that provide additional capabilities for TextBox control.
    /// </summary>
    public static class TextBoxBehavior
    {
        /// <summary>
        /// Identifies the UpdateOnEnter dependency property.
        /// </summary>
        public static readonly DependencyProperty UpdateOnEnterProperty =
            DependencyProperty.RegisterAttached("UpdateOnEnter", typeof(bool), typeof(TextBoxBehavior),
            new UIPropertyMetadata(false, (s, e) =>
                {
                    var textBox = (TextBox)s;
                    // The handler is registered with handledEventsToo set to true, so it still
                    // runs when another handler has already marked the KeyDown as handled. Removal
                    // with a fresh delegate works because delegates to the same static method
                    // compare equal.
                    if ((bool)e.NewValue)
                        textBox.AddHandler(TextBox.KeyDownEvent, new KeyEventHandler(HandleTextBoxKeyDown), true);
                    else
                        textBox.RemoveHandler(TextBox.KeyDownEvent, new KeyEventHandler(HandleTextBoxKeyDown));
                }));

        /// <summary>
        /// Sets whether text box should update it's sources when the Enter key is pressed.
        /// </summary>
        public static void SetUpdateOnEnter(TextBox obj, bool value)
        {
            obj.SetValue(UpdateOnEnterProperty, value);
        }

        /// <summary>
        /// Gets whether text box should update it's sources when the Enter key is pressed.
        /// </summary>
        public static bool GetUpdateOnEnter(TextBox obj)
        {
            return (bool)obj.GetValue(UpdateOnEnterProperty);
        }

        /// <summary>
        /// Runs for every key press on a subscribed TextBox but acts only on Return, and only while
        /// the property is still true.
        /// </summary>
        private static void HandleTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                var textBox = (TextBox)sender;
                if (GetUpdateOnEnter(textBox))
                {
                    var expression = textBox.GetBindingExpression(TextBox.TextProperty);
                    if (expression != null)
                    {
                        // Pushing the edited text to the source and then reading it back makes the
                        // box show the value as the source and any converter or StringFormat
                        // render it.
                        expression.UpdateSource();
                        expression.UpdateTarget();
                    }
                    // The event is raised even when Text has no binding, so listeners learn that
                    // editing ended either way.
                    var args = new EditCompletedEventArgs(textBox, true);
                    textBox.RaiseEvent(args);
                }
            }
        }

        /// <summary>
        /// Identifies the StringFormat dependency property.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.RegisterAttached(
                "StringFormat", 
                typeof(string), 
                typeof(TextBoxBehavior),
                new PropertyMetadata(null, (s, e) =>
                {
                    // Null or non-string values are ignored, so clearing the property leaves the
                    // current binding and its format unchanged.
                    if (e.NewValue is string)
                    {
                        var textBox = (TextBox)s;
                        bool success = ResetBindingWithStringFormat(textBox, (string)e.NewValue);
                        
                        // When no binding exists yet and the box is not loaded, the rebuild is
                        // retried once on Loaded. If the box is already loaded, the format is not
                        // applied.
                        if (!success && !textBox.IsLoaded)
                            textBox.Loaded += HandleTextBoxLoadedForStringFormat;
                    }
                }));

        /// <summary>
        /// Sets the string format.
        /// </summary>
        public static void SetStringFormat(TextBox obj, string value)
        {
            obj.SetValue(StringFormatProperty, value);
        }

        /// <summary>
        /// Gets the string format.
        /// </summary>
        public static string GetStringFormat(TextBox obj)
        {
            return (string)obj.GetValue(StringFormatProperty);
        }

        private static void HandleTextBoxLoadedForStringFormat(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Unsubscribing first keeps the retry to a single run per subscription.
            textBox.Loaded -= HandleTextBoxLoadedForStringFormat;
            ResetBindingWithStringFormat(textBox, GetStringFormat(textBox));
        }

        /// <summary>
        /// WPF does not allow a Binding to be changed once it is in use, so a copy carrying the new
        /// StringFormat replaces it. Returns false, changing nothing, when Text has no binding.
        /// </summary>
        private static bool ResetBindingWithStringFormat(TextBox textBox, string formatString)
        {
            var expr = textBox.GetBindingExpression(TextBox.TextProperty);
            if (expr == null)
                return false;
            var bind = expr.ParentBinding;
            if (bind == null)
                return false;

            // make a copy of the current binding
            var newBinding = new Binding
            {
                Path = bind.Path,
                Mode = bind.Mode,
                Converter = bind.Converter,
                ConverterParameter = bind.ConverterParameter,
                ConverterCulture = bind.ConverterCulture,
                FallbackValue = bind.FallbackValue,
                TargetNullValue = bind.TargetNullValue,
                BindingGroupName = bind.BindingGroupName,
                UpdateSourceTrigger = bind.UpdateSourceTrigger,
                ValidatesOnDataErrors = bind.ValidatesOnDataErrors,
                ValidatesOnExceptions = bind.ValidatesOnExceptions,
                NotifyOnValidationError = bind.NotifyOnValidationError,
                NotifyOnSourceUpdated = bind.NotifyOnSourceUpdated,
                NotifyOnTargetUpdated = bind.NotifyOnTargetUpdated,
                StringFormat = formatString,
            };

            // copy the source
            if (bind.RelativeSource != null)
                newBinding.RelativeSource = bind.RelativeSource;
            else if (bind.ElementName != null)
                newBinding.ElementName = bind.ElementName;
            else if (bind.Source != null)
                newBinding.Source = bind.Source;

            // copy the validation rules 
            if (bind.ValidationRules != null && bind.ValidationRules.Count > 0)
                foreach (ValidationRule rule in bind.ValidationRules)
                    newBinding.ValidationRules.Add(rule);

            // Setting the new binding replaces the old expression on Text.
            textBox.SetBinding(TextBox.TextProperty, newBinding);
            return true;
        }

        #region AutoComplete


        /// <summary>
        /// Holds the values and options for one TextBox and completes typed text against them. It
        /// stays subscribed to TextChanged until Detach is called.
        /// </summary>
        private class AutoCompleteHelper
        {
            public IList Values { get; set; }
            public AutoCompleteOptions Options { get; set; }
            /// <summary>
            /// Index where the typed prefix ends and the auto-filled tail begins, or -1 before any
            /// completion. UndoLastChange uses it to restore the selection.
            /// </summary>
            int _SelectionStart = -1;
            private TextBox _TextBox;
            /// <summary>
            /// Set while this class changes the text itself, so the TextChanged events caused by
            /// those changes are ignored.
            /// </summary>
            private bool _Updating;

            public AutoCompleteHelper(TextBox textBox, IList values, AutoCompleteOptions options)
            {
                _TextBox = textBox;
                Options = options;
                // Only an IList<object> gets a sorted copy, ordered by the default comparer, so
                // matches favour the earliest value in that order. Any other IList is searched in
                // its own order.
                var vals = values as IList<object>;
                if (vals != null)
                    Values = vals.OrderBy(s => s).ToList();
                else
                    Values = values;
                textBox.TextChanged += new TextChangedEventHandler(HandleTextChanged);
            }

            private void HandleTextChanged(object sender, TextChangedEventArgs e)
            {
                // With Options equal to None, the helper stays attached but does nothing.
                if (_Updating || Options == AutoCompleteOptions.None)
                    return;

                bool wasAdded = false;
                foreach (var change in e.Changes)
                {
                    if (change.AddedLength > 0)
                    {
                        wasAdded = true;
                        break;
                    }
                }

                // Deletions add no characters, so nothing is completed. The saved start is only
                // clamped so it cannot point past the shortened text.
                if (!wasAdded)
                {
                    if (_SelectionStart > _TextBox.Text.Length)
                        _SelectionStart = _TextBox.Text.Length;
                    return;
                }

                var text = _TextBox.Text;
                var found = false;

                // The first value whose text begins with the whole typed text wins. Example:
                // values "apple" and "apricot" with "ap" typed gives "apple", with _SelectionStart
                // = 2 and "ple" selected, so the next keystroke overwrites the suggestion.
                foreach (var value in Values)
                {
                    string str = System.Convert.ToString(value);
                    System.StringComparison comparison;
                    // DontConvertCase makes the match case-sensitive. Otherwise case is ignored
                    // under the current culture.
                    if (DontConvertCase)
                        comparison = StringComparison.CurrentCulture;
                    else
                        comparison = StringComparison.CurrentCultureIgnoreCase;
                    if (str.StartsWith(text, comparison))
                    {
                        found = true;
                        _SelectionStart = text.Length;
                        _Updating = true;
                        // Assigning Text raises TextChanged again right away, and _Updating makes
                        // that nested call return early.
                        _TextBox.Text = str;
                        _TextBox.Select(_SelectionStart, str.Length - _SelectionStart);
                        _Updating = false;
                        break;
                    }
                }

                // Without FreeText, text that matches no value is reverted. The undo is queued on
                // the dispatcher so it runs after the current TextChanged handling has finished.
                if (!found && !FreeText)
                    _TextBox.Dispatcher.BeginInvoke(new Action(UndoLastChange));
            }
            private bool FreeText
            {
                get
                {
                    return (Options & AutoCompleteOptions.FreeText) == AutoCompleteOptions.FreeText;
                }
            }

            private bool DontConvertCase
            {
                get
                {
                    return (Options & AutoCompleteOptions.DontConvertCase) == AutoCompleteOptions.DontConvertCase;
                }
            }

            /// <summary>
            /// Undoes the edit that matched nothing and reselects the auto-filled tail from the
            /// saved start, guarded by _Updating like the completion itself.
            /// </summary>
            private void UndoLastChange()
            {
                _Updating = true;
                _TextBox.Undo();
                var text = _TextBox.Text;
                if (!string.IsNullOrEmpty(text) && _SelectionStart >= 0)
                    _TextBox.Select(_SelectionStart, text.Length - _SelectionStart);
                _Updating = false;
            }

            /// <summary>
            /// Must be called before a helper is replaced, or both helpers would keep reacting to
            /// the same TextBox.
            /// </summary>
            public void Detach()
            {
                _TextBox.TextChanged -= HandleTextChanged;
            }
        }

        /// <summary>
        /// Identifies the AutoCompleteOptions dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoCompleteOptionsProperty =
            DependencyProperty.RegisterAttached(
                "AutoCompleteOptions", 
                typeof(AutoCompleteOptions), 
                typeof(TextBoxBehavior),
                new PropertyMetadata(AutoCompleteOptions.ReadOnly));

        public static void SetAutoCompleteOptions(DependencyObject obj, AutoCompleteOptions value)
        {
            obj.SetValue(AutoCompleteOptionsProperty, value);
        }

        public static AutoCompleteOptions GetAutoCompleteOptions(DependencyObject obj)
        {
            return (AutoCompleteOptions)obj.GetValue(AutoCompleteOptionsProperty);
        }

        /// <summary>
        /// Identifies the AutoCompleteList dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoCompleteListProperty =
            DependencyProperty.RegisterAttached("AutoCompleteList", 
            typeof(object), 
            typeof(TextBoxBehavior), 
            new PropertyMetadata(null, (s, e) =>
            {
                // The callback stores a helper back into this same property, which calls it again.
                // This check ends that nested call.
                if (e.NewValue is AutoCompleteHelper)
                    return;
                var vals = e.NewValue as IList;
                if (vals == null)
                    return;
                // The property may sit on a container, in which case the first TextBox found below
                // it is used.
                var textBox = s as TextBox;
                if (textBox == null)
                    textBox = s.GetFirstDescendent<TextBox>();
                // Before the visual tree exists, no TextBox can be found, so creation waits for
                // Loaded. The helper is then stored on the TextBox itself, and only if that
                // TextBox has no value of its own.
                if (textBox == null)
                {
                    var element = (FrameworkElement)s;
                    element.Loaded += delegate
                    {
                        var fe = (FrameworkElement)element;
                        textBox = fe.GetFirstDescendent<TextBox>();
                        if (textBox == null)
                            return;
                        if (textBox.GetValue(AutoCompleteListProperty) == null)
                        {
                            textBox.SetValue(
                                AutoCompleteListProperty, 
                                new AutoCompleteHelper(textBox, vals, GetAutoCompleteOptions(s)));
                        }
                    };
                    return;
                }
                // A helper that the Loaded path stored on the TextBox itself is detached as well.
                var oldHelper = e.OldValue as AutoCompleteHelper ?? textBox.GetValue(AutoCompleteListProperty) as AutoCompleteHelper;
                if (oldHelper != null)
                    oldHelper.Detach();
                // Replacing the list with the helper keeps the helper alive as long as the
                // element. The options are read from the element the property was set on, not from
                // the TextBox.
                s.SetValue(
                    AutoCompleteListProperty, 
                    new AutoCompleteHelper(textBox, vals, GetAutoCompleteOptions(s)));
            }));

        public static void SetAutoCompleteList(FrameworkElement obj, IList value)
        {
            obj.SetValue(AutoCompleteListProperty, value);
        }

        /// <summary>
        /// Returns the values held by the helper, which is the sorted copy when one was made. It
        /// returns null while the property still holds a plain list, as on a container whose helper
        /// was stored on its TextBox during Loaded.
        /// </summary>
        public static IList GetAutoCompleteList(FrameworkElement obj)
        {
            var helper = obj.GetValue(AutoCompleteListProperty) as AutoCompleteHelper;
            if (helper != null)
                return helper.Values;
            return null;
        }
        #endregion
    }
}
