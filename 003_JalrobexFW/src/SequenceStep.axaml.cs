/*
 * A row editor for one sequencer Step. It offers a combo box of every Commands value, a numeric
 * argument and a units label. Selection and value changes are written straight back into the Step
 * object the row was built with. The chosen command decides whether the argument is shown, its
 * upper limit and its unit text, and MaxFilters caps Goto positions. InitializeComponent must run
 * before any control is touched, because it loads the XAML and looks up the named controls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Jalrobex.FW.Sequencer;
using System;
using System.Linq;

namespace Jalrobex.FW
{
    public class SequenceStep : UserControl
    {
        Step CurrentStep { get; set; }

        /// <summary>
        /// Filter count used as the Goto limit; the default of 5 holds only when the parameterless
        /// constructor is used.
        /// </summary>
        int MaxFilters = 5;
        internal ComboBox StepType;
        internal NumericUpDown Argument;
        internal Label Units;

        /// <summary>
        /// Fills the command list but attaches no Step.
        /// </summary>
        public SequenceStep()
        {
            InitializeComponent();
            StepType.ItemsSource = Enum.GetValues(typeof(Jalrobex.FW.Sequencer.Commands)).Cast<Jalrobex.FW.Sequencer.Commands>();

        }
        /// <summary>
        /// MaxFilters and CurrentStep are set before the selection so that ChangedStep, raised by
        /// the selection, sees the right limit and target. The argument is set last, after the
        /// command has chosen its range.
        /// </summary>
        internal SequenceStep(Step step, int maxFilters)
        {
            InitializeComponent();
            StepType.ItemsSource = Enum.GetValues(typeof(Jalrobex.FW.Sequencer.Commands)).Cast<Jalrobex.FW.Sequencer.Commands>();

            MaxFilters = maxFilters;
            CurrentStep = step;
            StepType.SelectedItem = CurrentStep.Command;
            Argument.Value = CurrentStep.Argument;
        }

        private void ArguementChanged(object sender, NumericUpDownValueChangedEventArgs e)
        {

            // Argument is null until InitializeComponent has looked it up, so events raised while
            // the XAML loads are ignored.
            if (Argument != null)
                CurrentStep.Argument = Convert.ToInt32(Argument.Value);
        }

        private void ChangedStep(object sender, SelectionChangedEventArgs e)
        {
            // If nothing is selected the parse fails and step keeps the enum's zero value.
            Enum.TryParse(StepType.SelectedItem?.ToString(), out Jalrobex.FW.Sequencer.Commands step);
            CurrentStep.Command = step;

            switch (step)
            {
                case Jalrobex.FW.Sequencer.Commands.Delay:
                    Argument.IsVisible = true;
                    Units.IsVisible = true;
                    Argument.Maximum = 99000;
                    // Replaces an argument small enough to be a leftover filter position with a
                    // one second default: with MaxFilters 5, an argument of 5 becomes 1000, while
                    // 6 is kept as a delay.
                    if (CurrentStep.Argument <= MaxFilters) Argument.Value = 1000;
                    Units.Content = "msec";
                    break;
                case Jalrobex.FW.Sequencer.Commands.Pause:
                    Argument.IsVisible = false;
                    Units.IsVisible = false;
                    break;
                case Jalrobex.FW.Sequencer.Commands.Goto:
                    Argument.IsVisible = true;
                    Units.IsVisible = true;
                    // Clamped before the maximum is lowered, so a 1000 ms delay argument switched
                    // to Goto with 5 filters becomes position 5.
                    if (Argument.Value> MaxFilters) Argument.Value = MaxFilters;
                    Argument.Maximum = MaxFilters;
                    Units.Content = "Position";
                    break;
                case Jalrobex.FW.Sequencer.Commands.Repeat:
                    Argument.IsVisible = true;
                    Units.IsVisible = true;
                    Argument.Maximum = 99;
                    Units.Content = "Count";
                    break;
                default:

                    Argument.IsVisible = false;
                    Units.IsVisible = false;
                    break;
            }

        }
        /// <summary>
        /// Passing false skips the XAML load and only looks up the named controls.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if(loadXaml) AvaloniaXamlLoader.Load(this);
            StepType = this.FindControl<ComboBox>("StepType");
            Argument = this.FindControl<NumericUpDown>("Argument");
            Units = this.FindControl<Label>("Units");
        }
    }
}
