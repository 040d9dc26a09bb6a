/*
 * Turns a TextBox into a digit-only field whose text always has the shape 0:00:00:00. Typed digits
 * go into a private buffer of at most seven characters, and RefreshText rebuilds the whole Text
 * from that buffer after each change. Backspace and Delete drop the last buffered digit, and paste
 * and cut are refused. Gaining focus clears the buffer and saves the current text so Escape can
 * restore it.
 */
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;

namespace QuaviZo.sources {
	public class MaskedTextBox1 : TextBox {

		/// <summary>
		/// Registers a coercion callback on TextProperty for this type only; ForceText hands back
		/// the incoming value unchanged.
		/// </summary>
		static MaskedTextBox1() {
            FrameworkPropertyMetadata data = new FrameworkPropertyMetadata();
            data.CoerceValueCallback = new CoerceValueCallback(ForceText);
			TextProperty.OverrideMetadata(typeof(MaskedTextBox1), data);
		}

        private static object ForceText(DependencyObject sender, object value) {
            MaskedTextBox1 textBox = (MaskedTextBox1)sender;
            return value;
        }

        public MaskedTextBox1() {

            // disable cut/paste
            this.CommandBindings.Add(new CommandBinding(
                ApplicationCommands.Paste, null, CancelCommand
            ));
            this.CommandBindings.Add(new CommandBinding(
                ApplicationCommands.Cut, null, CancelCommand
            ));

            // start with the empty format
            this.Text = DefaultMask;
        }

        // event handler to cancel an action
        private static void CancelCommand(object sender, CanExecuteRoutedEventArgs e) {
            // With CanExecute false, WPF refuses the Paste or Cut command, so text can only arrive
            // through OnPreviewTextInput.
            e.CanExecute = false;
            e.Handled = true;
        }

		/// <summary>
		/// Digits typed since focus arrived, oldest first; seven digits fill every digit position
		/// of the pattern.
		/// </summary>
		private string iText = "";
        private string lastText = "";

        // The "mask" for this control
        private const string DefaultMask = "0:00:00:00";



        #region Managing text input

        protected override void OnPreviewTextInput(TextCompositionEventArgs e) {

            if (IsReadOnly) { // handle read only case
                e.Handled = true;
                return;
            }

            int selectionStart = this.SelectionStart;
            int selCount = this.Text.Length;

            // A digit is appended only if the input is a single character and fewer than seven
            // digits are buffered. The text is rebuilt and the event handled either way, so the
            // TextBox never inserts raw input.
            if (e.Text.Length == 1) {
                // check for a numeral input
                if (e.Text[0] >= '0' && e.Text[0] <= '9' && iText.Length < 7) {
                    iText += e.Text;
                }
            } else {
                // nope; ignore
            }
            RefreshText();
            e.Handled = true;
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e) {
            // The first digit typed after focus replaces the displayed value instead of extending
            // it.
            iText = "";
            lastText = Text;
        }

        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e) {
        }


        #endregion

        #region Managing special keys

        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            base.OnPreviewKeyDown(e);
            int selectionStart = this.SelectionStart;

            if (e.Key == Key.Delete || e.Key == Key.Back) {
                // Removes the last digit typed, wherever the caret is; with an empty buffer the
                // key is still swallowed.
                int i = iText.Length;
                if (i > 0) {
                    iText = iText.Substring(0, i - 1);
                    RefreshText();
                }
				e.Handled = true;
            }
            else if(e.Key == Key.Return) {
				this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
				e.Handled = true;
            }
			else if(e.Key == Key.Escape) {
				Text = lastText;
				this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
				e.Handled = true;
			}
        }

		private void RefreshText() {
			int length = iText.Length;
			// Digits fill the pattern from the right: buffer 12345 hits case 5, which joins 0:0,
			// 1, :23 and :45 into 0:01:23:45.
			switch(length) {
			case 0:
				Text = "0:00:00:00";
				break;
			case 1:
				Text = "0:00:00:0" + iText;
				break;
			case 2:
				Text = "0:00:00:" +  iText;
				break;
			case 3:
				Text = "0:00:0"+ iText.Substring(0,1) + ":" + iText.Substring(1,2);
				break;
			case 4:
				Text = "0:00:" + iText.Substring(0,2) + ":" + iText.Substring(2,2);
				break;
			case 5:
				Text = "0:0" + iText.Substring(0,1) + ":" + iText.Substring(1,2) + ":" + iText.Substring(3,2);
				break;
			case 6:
				Text = "0:" + iText.Substring(0,2) + ":" + iText.Substring(2,2) + ":" + iText.Substring(4,2);
				break;
			case 7:
				Text = iText.Substring(0,1) + ":" + iText.Substring(1,2) + ":" + iText.Substring(3,2) + ":" + iText.Substring(5,2);
				break;
		}
			SelectionStart = Text.Length;
		}
        #endregion

    }
}
