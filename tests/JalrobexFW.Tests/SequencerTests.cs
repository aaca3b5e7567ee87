using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Jalrobex.FW;
using Jalrobex.FW.Sequencer;
using static JalrobexFW.Tests.Sandbox;

namespace JalrobexFW.Tests;

public class SequencerTests
{
    static (FilterWheelControl, SequenceUI) OpenSequencer(Sandbox sb)
    {
        var w = sb.Open();
        Click(w.FWC.ConnectButton);
        Click(Menu(w, "_Sequencer"));
        return (w.FWC, sb.Find<SequenceUI>());
    }

    static SequenceStep Row(SequenceUI ui, int i) => (SequenceStep)ui.SequnceSteps.Children[i];

    static void SetStep(SequenceUI ui, int i, Commands c, int arg = 1)
    {
        Row(ui, i).StepType.SelectedItem = c;
        Row(ui, i).Argument.Value = arg;
    }

    static bool At(FilterWheelControl fwc, int pos) =>
        fwc.FiltersWrapPanel.Children.OfType<Button>().Any(b => b.Name == pos.ToString() && b.Foreground == Brushes.Green);

    [AvaloniaFact]
    public void Step_types_set_their_units_and_limits()
    {
        using var sb = new Sandbox();
        var (_, ui) = OpenSequencer(sb);
        var row = Row(ui, 0);
        Assert.Equal(new[] { Commands.None, Commands.Delay, Commands.Pause, Commands.Goto, Commands.Repeat }, row.StepType.ItemsSource.Cast<Commands>());
        Assert.False(row.Argument.IsVisible);
        row.StepType.SelectedItem = Commands.Delay;
        Assert.Equal(("msec", 1000m, 99000m), (row.Units.Content, row.Argument.Value, row.Argument.Maximum));
        Assert.True(row.Argument.IsVisible);
        row.StepType.SelectedItem = Commands.Goto;
        Assert.Equal(("Position", 5m, 5m), (row.Units.Content, row.Argument.Value, row.Argument.Maximum));
        row.StepType.SelectedItem = Commands.Repeat;
        Assert.Equal(("Count", 99m), (row.Units.Content, row.Argument.Maximum));
        row.StepType.SelectedItem = Commands.Pause;
        Assert.False(row.Argument.IsVisible || row.Units.IsVisible);
    }

    [AvaloniaFact]
    public void Add_remove_and_clear_keep_at_least_one_step()
    {
        using var sb = new Sandbox();
        var (_, ui) = OpenSequencer(sb);
        SetStep(ui, 0, Commands.Delay, 2000);
        Click(ui.AddButton);
        Click(ui.AddButton);
        Assert.Equal(3, ui.SequnceSteps.Children.Count);
        Assert.Equal(Commands.Delay, Row(ui, 0).StepType.SelectedItem);
        Assert.Equal(2000m, Row(ui, 0).Argument.Value);
        Click(ui.RemoveButton);
        Click(ui.RemoveButton);
        Click(ui.RemoveButton);
        Assert.Single(ui.SequnceSteps.Children);
        Click(ui.AddButton);
        Click(ui.ClearButton);
        Assert.Single(ui.SequnceSteps.Children);
        Assert.Equal(Commands.None, Row(ui, 0).StepType.SelectedItem);
    }

    [AvaloniaFact]
    public void Start_runs_the_steps_and_a_pause_waits_for_continue()
    {
        using var sb = new Sandbox();
        var (fwc, ui) = OpenSequencer(sb);
        SetStep(ui, 0, Commands.Goto, 3);
        Click(ui.AddButton);
        SetStep(ui, 1, Commands.Pause);
        Click(ui.AddButton);
        SetStep(ui, 2, Commands.Delay, 300);
        Click(ui.AddButton);
        SetStep(ui, 3, Commands.Goto, 5);
        Click(ui.StartButton);
        Assert.True(Pump(() => ui.ContinueButton.IsEnabled));
        Assert.False(ui.StartButton.IsEnabled);
        Assert.Equal(Brushes.Red, Row(ui, 1).Background);
        Assert.True(Pump(() => At(fwc, 2)));
        Pump(() => false, 300);
        Assert.True(At(fwc, 2));
        Click(ui.ContinueButton);
        Assert.True(Pump(() => ui.StartButton.IsEnabled && At(fwc, 4)));
        Assert.False(ui.ContinueButton.IsEnabled);
    }

    [AvaloniaFact]
    public void Repeat_runs_the_earlier_steps_again_count_times()
    {
        using var sb = new Sandbox();
        var (fwc, ui) = OpenSequencer(sb);
        SetStep(ui, 0, Commands.Goto, 2);
        Click(ui.AddButton);
        SetStep(ui, 1, Commands.Goto, 1);
        Click(ui.AddButton);
        SetStep(ui, 2, Commands.Repeat, 2);
        Click(ui.StartButton);
        Assert.True(Pump(() => !ui.StartButton.IsEnabled));
        Assert.True(Pump(() => ui.StartButton.IsEnabled));
        var log = File.ReadAllText(sb.LogFile);
        Assert.Equal(3, log.Split("Sequence step 0 - Command Goto - Argument 2").Length - 1);
        Assert.Equal(3, log.Split("Sequence step 2 - Command Repeat").Length - 1);
    }

    [AvaloniaFact]
    public void A_failing_step_ends_the_run_with_the_error_logged()
    {
        using var sb = new Sandbox(unhomed: true);
        var (_, ui) = OpenSequencer(sb);
        SetStep(ui, 0, Commands.Goto, 3);
        Click(ui.StartButton);
        Assert.True(Pump(() => File.ReadAllText(sb.LogFile).Contains("Wheel not homed")));
        Pump(() => false, 200);
        Assert.True(ui.StartButton.IsEnabled && ui.AddButton.IsEnabled && ui.IsVisible);
    }
}
