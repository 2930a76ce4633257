/*
 * An on-screen keyboard control whose template supplies a popup, a text box and named key buttons,
 * which OnApplyTemplate looks up and wires. Letter and digit keys raise a TextInput event on
 * whatever element has keyboard focus. That event carries the key's Content, upper- or lower-cased
 * by the caps flag. The back key raises a Back KeyDown on that element instead. Text typed into
 * PART_TEXT is copied into the Text dependency property, and IsOpen follows focus, mouse-down and
 * the OK key. Both properties also raise PropertyChanged when set through their CLR setters.
 */
namespace TellaVio.RADS.Libs
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    public class KeyboardControl : Control, INotifyPropertyChanged
    {
        /// <summary>
        /// Template parts looked up in OnApplyTemplate by the names PART_0 to PART_9 and PART_A to
        /// PART_Z; all of them share btn_Click.
        /// </summary>
        Button btn0;
        Button btn1;
        Button btn2;
        Button btn3;
        Button btn4;
        Button btn5;
        Button btn6;
        Button btn7;
        Button btn8;
        Button btn9;
        Button btnA;
        Button btnB;
        Button btnC;
        Button btnD;
        Button btnE;
        Button btnF;
        Button btnG;
        Button btnH;
        Button btnI;
        Button btnJ;
        Button btnK;
        Button btnL;
        Button btnM;
        Button btnN;
        Button btnO;
        Button btnP;
        Button btnQ;
        Button btnR;
        Button btnS;
        Button btnT;
        Button btnU;
        Button btnV;
        Button btnW;
        Button btnX;
        Button btnY;
        Button btnZ;

        Button btnBack;
        Button btnOk;
        Button btnCaps;

        /// <summary>
        /// Found under the name PART_TEXT; its TextChanged event feeds the Text property.
        /// </summary>
        AdvancedTextBox textBox;
        /// <summary>
        /// Caps state read by btn_Click; it starts false, so keys type lower case until the caps
        /// key is pressed.
        /// </summary>
        bool caps;

        static KeyboardControl()
        {
            // Points the default style lookup at this type, so the template holding the PART_
            // elements comes from the style keyed by KeyboardControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(KeyboardControl), new FrameworkPropertyMetadata(typeof(KeyboardControl)));
            // The static fields declared at the bottom of the class are assigned only here, before
            // any instance exists.
            IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(KeyboardControl));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(KeyboardControl));
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            // Only this setter raises PropertyChanged; a change made through SetValue or a binding
            // updates the dependency property without it.
            set
            {
                SetValue(IsOpenProperty, value);
                OnPropertyChanged("IsOpen");
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                OnPropertyChanged("Text");
            }
        }

        public override void OnApplyTemplate()
        {
            // The Popup part is optional; when present it takes focus each time it opens.
            Popup popup = this.GetTemplateChild("Popup") as Popup;
            if (popup != null)
            {
                popup.Opened += delegate { popup.Focus(); };
            }

            // Focus drives visibility: losing focus closes the keyboard and gaining it opens it
            // again.
            this.LostFocus += (sender, e) => IsOpen = false;
            this.GotFocus += (sender, e) => IsOpen = true;

            // Unlike the popup, PART_TEXT and every button part below are required: a missing
            // part, or one of another type, leaves the field null and the next event subscription
            // throws.
            textBox = this.GetTemplateChild("PART_TEXT") as AdvancedTextBox;
            // Copying is one way, so setting Text from outside does not change what the text box
            // shows.
            textBox.TextChanged += delegate { Text = textBox.Text; };

            btn0 = this.GetTemplateChild("PART_0") as Button;
            btn0.Click += new RoutedEventHandler(btn_Click);

            btn1 = this.GetTemplateChild("PART_1") as Button;
            btn1.Click += new RoutedEventHandler(btn_Click);
            // PART_1 alone also gets a MouseDown handler, btn1_MouseDown, which marks that event
            // handled.
            btn1.MouseDown += new MouseButtonEventHandler(btn1_MouseDown);

            btn2 = this.GetTemplateChild("PART_2") as Button;
            btn2.Click += new RoutedEventHandler(btn_Click);

            btn3 = this.GetTemplateChild("PART_3") as Button;
            btn3.Click += new RoutedEventHandler(btn_Click);

            btn4 = this.GetTemplateChild("PART_4") as Button;
            btn4.Click += new RoutedEventHandler(btn_Click);

            btn5 = this.GetTemplateChild("PART_5") as Button;
            btn5.Click += new RoutedEventHandler(btn_Click);

            btn6 = this.GetTemplateChild("PART_6") as Button;
            btn6.Click += new RoutedEventHandler(btn_Click);

            btn7 = this.GetTemplateChild("PART_7") as Button;
            btn7.Click += new RoutedEventHandler(btn_Click);

            btn8 = this.GetTemplateChild("PART_8") as Button;
            btn8.Click += new RoutedEventHandler(btn_Click);

            btn9 = this.GetTemplateChild("PART_9") as Button;
            btn9.Click += new RoutedEventHandler(btn_Click);

            btnA = this.GetTemplateChild("PART_A") as Button;
            btnA.Click += new RoutedEventHandler(btn_Click);

            btnB = this.GetTemplateChild("PART_B") as Button;
            btnB.Click += new RoutedEventHandler(btn_Click);

            btnC = this.GetTemplateChild("PART_C") as Button;
            btnC.Click += new RoutedEventHandler(btn_Click);

            btnD = this.GetTemplateChild("PART_D") as Button;
            btnD.Click += new RoutedEventHandler(btn_Click);

            btnE = this.GetTemplateChild("PART_E") as Button;
            btnE.Click += new RoutedEventHandler(btn_Click);

            btnF = this.GetTemplateChild("PART_F") as Button;
            btnF.Click += new RoutedEventHandler(btn_Click);

            btnG = this.GetTemplateChild("PART_G") as Button;
            btnG.Click += new RoutedEventHandler(btn_Click);

            btnH = this.GetTemplateChild("PART_H") as Button;
            btnH.Click += new RoutedEventHandler(btn_Click);

            btnI = this.GetTemplateChild("PART_I") as Button;
            btnI.Click += new RoutedEventHandler(btn_Click);

            btnJ = this.GetTemplateChild("PART_J") as Button;
            btnJ.Click += new RoutedEventHandler(btn_Click);

            btnK = this.GetTemplateChild("PART_K") as Button;
            btnK.Click += new RoutedEventHandler(btn_Click);

            btnL = this.GetTemplateChild("PART_L") as Button;
            btnL.Click += new RoutedEventHandler(btn_Click);

            btnM = this.GetTemplateChild("PART_M") as Button;
            btnM.Click += new RoutedEventHandler(btn_Click);

            btnN = this.GetTemplateChild("PART_N") as Button;
            btnN.Click += new RoutedEventHandler(btn_Click);

            btnO = this.GetTemplateChild("PART_O") as Button;
            btnO.Click += new RoutedEventHandler(btn_Click);

            btnP = this.GetTemplateChild("PART_P") as Button;
            btnP.Click += new RoutedEventHandler(btn_Click);

            btnQ = this.GetTemplateChild("PART_Q") as Button;
            btnQ.Click += new RoutedEventHandler(btn_Click);

            btnR = this.GetTemplateChild("PART_R") as Button;
            btnR.Click += new RoutedEventHandler(btn_Click);

            btnS = this.GetTemplateChild("PART_S") as Button;
            btnS.Click += new RoutedEventHandler(btn_Click);

            btnT = this.GetTemplateChild("PART_T") as Button;
            btnT.Click += new RoutedEventHandler(btn_Click);

            btnU = this.GetTemplateChild("PART_U") as Button;
            btnU.Click += new RoutedEventHandler(btn_Click);

            btnV = this.GetTemplateChild("PART_V") as Button;
            btnV.Click += new RoutedEventHandler(btn_Click);

            btnW = this.GetTemplateChild("PART_W") as Button;
            btnW.Click += new RoutedEventHandler(btn_Click);

            btnX = this.GetTemplateChild("PART_X") as Button;
            btnX.Click += new RoutedEventHandler(btn_Click);

            btnY = this.GetTemplateChild("PART_Y") as Button;
            btnY.Click += new RoutedEventHandler(btn_Click);

            btnZ = this.GetTemplateChild("PART_Z") as Button;
            btnZ.Click += new RoutedEventHandler(btn_Click);

            // Back and Caps use their own handlers rather than btn_Click, and OK only closes the
            // keyboard.
            btnOk = this.GetTemplateChild("PART_OK") as Button;
            btnOk.Click += new RoutedEventHandler(btnOk_Click);

            btnBack = this.GetTemplateChild("PART_BACK") as Button;
            btnBack.Click += new RoutedEventHandler(btnBack_Click);

            btnCaps = this.GetTemplateChild("PART_CAPS") as Button;
            btnCaps.Click += new RoutedEventHandler(btnCaps_Click);

            // A press on the control opens it, and setting Handled stops the press from bubbling
            // past this control.
            this.MouseDown += (sender, e) =>
            {
                IsOpen = true;
                e.Handled = true;
            };
        }

        /// <summary>
        /// Toggles caps for later key presses and marks the caps key's Click handled so it goes no
        /// further.
        /// </summary>
        void btnCaps_Click(object sender, RoutedEventArgs e)
        {
            if (caps)
            {
                caps = false;
            }
            else
            {
                caps = true;
            }
            e.Handled = true;
        }

        void btn1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Back is simulated as a KeyDown routed event raised directly on the focused element,
            // using this control's presentation source and a zero timestamp, so that element
            // reacts as it would to that key.
            var key = Key.Back;
            var focusedElement = Keyboard.FocusedElement;
            var routedEvent = Keyboard.KeyDownEvent;

            focusedElement.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(this), 0, key) { RoutedEvent = routedEvent });
        }

        void btnOk_Click(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
            e.Handled = true;
        }

        void btn_Click(object sender, RoutedEventArgs e)
        {
            // Content must be non-null, and only its string form is used; for example, Content "q"
            // with caps on becomes "Q".
            string buttonValue = ((Button)sender).Content.ToString();

            // ToUpper and ToLower use the current culture.
            if (caps)
                buttonValue = buttonValue.ToUpper();
            else
                buttonValue = buttonValue.ToLower();

            var text = buttonValue[0];

            string str = buttonValue;


            // The text goes to whichever element has keyboard focus, not necessarily PART_TEXT; it
            // is raised there as a TextInput routed event carrying a composition of the whole
            // string.
            var element = Keyboard.FocusedElement;
            var routedEvent = TextCompositionManager.TextInputEvent;
            element.RaiseEvent(new TextCompositionEventArgs
                (InputManager.Current.PrimaryKeyboardDevice, new TextComposition(InputManager.Current, element, str))
                { RoutedEvent = routedEvent }
            );
        }

        public static DependencyProperty IsOpenProperty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name only when at least one handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {

            var eventArgs = new PropertyChangedEventArgs(propName);
            if (PropertyChanged != null)
            {

                PropertyChanged(this, eventArgs);

            }

        }

        public static DependencyProperty TextProperty;
    }
}
