/*
 * A window that edits and runs a list of Steps against a filter wheel. Sequences is the model, and
 * LoadSequenceSteps rebuilds one SequenceStep row per Step; each row edits its Step in place.
 * Start posts RunSequence to the UI dispatcher, which resets counters and launches a background
 * task. That task calls PerformStep in a loop until CurrentStep equals the step count, and every
 * UI change from it goes through Dispatcher.UIThread.Post. CurrentStep and ReleasedPause are
 * shared between the worker and the UI handlers: Continue sets ReleasedPause, and the worker sees
 * it on its next pass over the paused step.
 */
using ASCOM.Common;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Jalrobex.FW.Sequencer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Jalrobex.FW
{
    public class SequenceUI : Window
    {
        /// <summary>
        /// Index of the next step to run. A Repeat sets it back to 0, and the run ends when it
        /// equals Sequences.Count.
        /// </summary>
        int CurrentStep { get; set; } = 0;
        /// <summary>
        /// Never left empty by the shown code: the constructors and ClearAll add a Step, and
        /// RemoveStep keeps the last one.
        /// </summary>
        List<Step> Sequences = new List<Step>();
        FilterWheelManager.IFilterWheelExtensions FilterWheel;
        /// <summary>
        /// Set by the Continue button and cleared once the paused step has been passed.
        /// </summary>
        bool ReleasedPause { get; set; } = false;
        internal StackPanel SequnceSteps;
        internal Button AddButton;
        internal Button ClearButton;
        internal Button RemoveButton;
        internal Button ContinueButton;
        internal Button StartButton;

        /// <summary>
        /// Runs at most one step per call on the worker thread. It returns without advancing for an
        /// unreleased Pause or a Repeat that jumps back, which relies on the run loop calling it
        /// again.
        /// </summary>
        private void PerformStep()
        {
            if (CurrentStep < Sequences.Count)
            {
                var step = Sequences[CurrentStep];
                // Dark gray marks a step that has been reached.
                SetBackgroud(CurrentStep, Brushes.DarkGray);
                Logging.Log.LogInformation($"Sequence step {CurrentStep} - Command {step.Command} - Argument {step.Argument}");
                switch (step.Command)
                {
                    case Commands.None:
                        break;
                    case Commands.Delay:
                        // Blocks the worker thread only; the UI stays responsive.
                        Thread.Sleep(step.Argument);

                        break;
                    case Commands.Pause:
                        // While paused, each poll returns without advancing and the row stays red.
                        // After Continue, the next call restores gray, resets the button, clears
                        // the flag and falls through to advance.
                        if (ReleasedPause)
                        {
                            SetBackgroud(CurrentStep, Brushes.DarkGray);
                            Dispatcher.UIThread.Post(() => ContinueButton.Background = BackgroundColorButton, DispatcherPriority.Normal);
                            Dispatcher.UIThread.Post(() => ContinueButton.IsEnabled = false, DispatcherPriority.Normal);
                            ReleasedPause = false;
                        }
                        else
                        {
                            SetBackgroud(CurrentStep, Brushes.Red);
                            Dispatcher.UIThread.Post(() => ContinueButton.Background = Brushes.Green, DispatcherPriority.Normal);
                            Dispatcher.UIThread.Post(() => ContinueButton.Focus(), DispatcherPriority.Normal);
                            Dispatcher.UIThread.Post(() => ContinueButton.IsEnabled = true, DispatcherPriority.Normal);
                            return;
                        }

                        break;
                    case Commands.Goto:
                        // The argument is the 1-based position shown in the row, so an argument of
                        // 3 requests wheel position 2. The loop then polls every 100 ms until the
                        // wheel reports that position.
                        FilterWheel.Position = Convert.ToInt16(step.Argument - 1);
                        while (FilterWheel.Position != Convert.ToInt16(step.Argument - 1))
                        {
                            Thread.Sleep(100);
                        }
                        break;
                    case Commands.Repeat:
                        // Argument counts extra passes. With 2, the first visit raises RepeatCount
                        // to 1 and jumps to step 0, and the second raises it to 2 and jumps again.
                        // The third visit falls through, so the earlier steps run three times in
                        // all.
                        if (step.RepeatCount < step.Argument)
                        {
                            // On the first jump, counters of earlier Repeat steps are reset so an
                            // inner loop runs its full count again on every outer pass.
                            if (step.RepeatCount == 0)
                            {
                                for (int r = 0; r < CurrentStep; r++)
                                {
                                    if (Sequences[r].Command == Commands.Repeat) Sequences[r].RepeatCount = 0;
                                }
                            }
                            // Clears the highlight on the rows about to run again, using the
                            // theme's background.
                            for (int r = 0; r < CurrentStep; r++)
                            {
                                if(DeviceManager.Settings.DarkMode)
                                    SetBackgroud(r, Brushes.Black);
                                else
                                    SetBackgroud(r, Brushes.White);

                            }
                            step.RepeatCount++;
                            CurrentStep = 0;
                            return;
                        }
                        break;
                }
                CurrentStep++;
            }

        }
        /// <summary>
        /// Posts the change to the UI thread. An index past the current rows is skipped, and any
        /// exception in the update is discarded.
        /// </summary>
        void SetBackgroud(int index, ISolidColorBrush color)
        {
            Dispatcher.UIThread.Post(() => {
                try
                {
                    if (index < SequnceSteps.Children.Count)
                        (SequnceSteps.Children[index] as SequenceStep).Background = color;
                }
                catch { }
            }, DispatcherPriority.Normal);

        }

        public SequenceUI()
        {
            InitializeComponent();
            Sequences.Add(new Step());
            LoadSequenceSteps();
        }
        public SequenceUI(FilterWheelManager.IFilterWheelExtensions FW)
        {
            InitializeComponent();
            FilterWheel = FW;

            Sequences.Add(new Step());
            LoadSequenceSteps();
            // Stores the normal Continue colour so a released pause can restore it.
            BackgroundColorButton = ContinueButton.Background;
            ContinueButton.IsEnabled = false;
        }
        private void AddStep(object sender, RoutedEventArgs e)
        {
            Sequences.Add(new Step());
            LoadSequenceSteps();
        }
   
        private void ClearAll(object sender, RoutedEventArgs e)
        {
            Sequences.Clear();
            Sequences.Add(new Step());
            LoadSequenceSteps();

        }

        /// <summary>
        /// Removes only the last step and never goes below one.
        /// </summary>
        private void RemoveStep(object sender, RoutedEventArgs e)
        {
            if (Sequences.Count > 1)
            {
                Sequences.RemoveAt(Sequences.Count - 1);
                LoadSequenceSteps();
            }
        }
        IBrush BackgroundColorButton;
        private void ContinueSequence(object sender, RoutedEventArgs e)
        {
            ReleasedPause = true;
        }
        private void StartSequence(object sender, RoutedEventArgs e)
        {
            // RunSequence is queued at background priority rather than run inside the click
            // handler.
            Dispatcher.UIThread.Post(() => { RunSequence(); }, DispatcherPriority.Background);

        }
        /// <summary>
        /// Disables the editing buttons, resets CurrentStep and every RepeatCount, then returns a
        /// background task running the step loop. That task's finally block re-enables the buttons
        /// when the loop ends or throws.
        /// </summary>
        private Task RunSequence()
        {
            try
            {
                Dispatcher.UIThread.Post(() => AddButton.IsEnabled = false, DispatcherPriority.Normal);
                Dispatcher.UIThread.Post(() => RemoveButton.IsEnabled = false, DispatcherPriority.Normal);
                Dispatcher.UIThread.Post(() => ClearButton.IsEnabled = false, DispatcherPriority.Normal);
                Dispatcher.UIThread.Post(() => StartButton.IsEnabled = false, DispatcherPriority.Normal);
                CurrentStep = 0;
                if (ValidateSteps())
                {
                    // Recreating the rows drops the highlight colours left by a previous run.
                    LoadSequenceSteps();
                    foreach (var step in Sequences)
                    {
                        step.RepeatCount = 0;
                    }
                    return Task.Run(() =>
                    {
                        try
                        {
                            while (CurrentStep != Sequences.Count)
                            {
                                PerformStep();
                                // A short sleep between calls keeps a paused step from spinning
                                // the CPU.
                                Thread.Sleep(5);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.Log.LogError(ex.Message);

                            // The rethrow leaves the returned task faulted after the error is
                            // logged.
                            throw;
                        }
                        finally
                        {
                            Dispatcher.UIThread.Post(() => AddButton.IsEnabled = true, DispatcherPriority.Normal);
                            Dispatcher.UIThread.Post(() => RemoveButton.IsEnabled = true, DispatcherPriority.Normal);
                            Dispatcher.UIThread.Post(() => ClearButton.IsEnabled = true, DispatcherPriority.Normal);
                            Dispatcher.UIThread.Post(() => StartButton.IsEnabled = true, DispatcherPriority.Normal);
                        }


                    });
                }
            }
            catch (Exception ex)
            {
                Logging.Log.LogError(ex.Message);
            }
            finally
            {
                AddButton.IsEnabled = true;
                RemoveButton.IsEnabled = true;
                ClearButton.IsEnabled = true;
                StartButton.IsEnabled = true;
            }
            // Reached only when validation declines or setup throws before the worker task is
            // returned.
            return Task.Delay(1);
        }

        private bool ValidateSteps()
        {
          
            return true;
        }

        private void LoadSequenceSteps()
        {
            SequnceSteps.Children.Clear();
            foreach (var item in Sequences)
            {
                // Each row shares its Step object, and the wheel's name count bounds Goto
                // positions.
                SequnceSteps.Children.Add(new SequenceStep(item, FilterWheel.Names.Count()));
            }
        }
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml) AvaloniaXamlLoader.Load(this);
            SequnceSteps = this.FindControl<StackPanel>("SequnceSteps");
            AddButton = this.FindControl<Button>("AddButton");
            ClearButton= this.FindControl<Button>("ClearButton");
            RemoveButton = this.FindControl<Button>("RemoveButton");
            ContinueButton = this.FindControl<Button>("ContinueButton");
            StartButton = this.FindControl<Button>("StartButton");
        }
    }
}
