/*
 * A WPF dialog for editing the site list together with display, timer and update-check options.
 * Each option is a property that reads or writes its control directly, so the caller sets the
 * properties before showing the dialog and reads them back after DialogResult is true. Sites is
 * bound to the grid, so adding, removing and moving entries act on the collection itself. Each of
 * those actions, and OK, first commits any row the user is still editing, so typed text reaches
 * Sites before the list changes or is read.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixsavik.Shared;

namespace WebsiteVisitor;

public sealed class SiteEntry
{
    public string Title { get; set; } = "New";
    public string Url { get; set; } = "about:blank";
}

public partial class SetupWindow : Window
{
    /// <summary>
    /// The order here is the order of the combo box items, and the setter relies on it to turn a
    /// value into a SelectedIndex.
    /// </summary>
    private static readonly (UpdateCheckFrequency Value, string Label)[] UpdateCheckFrequencies =
    [
        (UpdateCheckFrequency.Daily, "Daily"),
        (UpdateCheckFrequency.Weekly, "Weekly"),
        (UpdateCheckFrequency.Monthly, "Monthly"),
        (UpdateCheckFrequency.Never, "Never"),
    ];

    public ObservableCollection<SiteEntry> Sites { get; } = [];

    public SetupWindow()
    {
        InitializeComponent();

        SitesGrid.ItemsSource = Sites;

        foreach (var (value, label) in UpdateCheckFrequencies)
        {
            UpdateCheckFrequencyComboBox.Items.Add(new ComboBoxItem { Content = label, Tag = value });
        }

        // Goes through the setter, which finds Weekly's position in the table above.
        UpdateCheckFrequency = UpdateCheckFrequency.Weekly;
    }

    public int ViewMode
    {
        // The result is a child position within the panel, so children that are not radio buttons
        // still take up an index.
        get => GetCheckedIndex(ViewModePanel);
        set => SetCheckedIndex(ViewModePanel, value);
    }

    public int ProgressBarPosition
    {
        get => GetCheckedIndex(ProgressBarPanel);
        set => SetCheckedIndex(ProgressBarPanel, value);
    }

    public int AddressBarMode
    {
        get => GetCheckedIndex(AddressBarPanel);
        set => SetCheckedIndex(AddressBarPanel, value);
    }

    public bool HintProgressbar
    {
        get => HintProgressbarCheckBox.IsChecked == true;
        set => HintProgressbarCheckBox.IsChecked = value;
    }

    public bool HintBrowserSelection
    {
        get => HintBrowserSelectionCheckBox.IsChecked == true;
        set => HintBrowserSelectionCheckBox.IsChecked = value;
    }

    public bool TimerRefreshEnabled
    {
        get => TimerRefreshCheckBox.IsChecked == true;
        set => TimerRefreshCheckBox.IsChecked = value;
    }

    public bool TimerCycleEnabled
    {
        get => TimerCycleCheckBox.IsChecked == true;
        set => TimerCycleCheckBox.IsChecked = value;
    }

    public int TimerRefreshInterval
    {
        // Empty text, or text that does not fit an int, falls back to 120 (for example "" gives
        // 120).
        get => ParseIntOrDefault(TimerRefreshTextBox.Text, 120);
        set => TimerRefreshTextBox.Text = value.ToString();
    }

    public int TimerCycleInterval
    {
        get => ParseIntOrDefault(TimerCycleTextBox.Text, 10);
        set => TimerCycleTextBox.Text = value.ToString();
    }

    public UpdateCheckFrequency UpdateCheckFrequency
    {
        // When nothing is selected, the getter reports Weekly.
        get => UpdateCheckFrequencyComboBox.SelectedItem is ComboBoxItem item && item.Tag is UpdateCheckFrequency value
            ? value
            : UpdateCheckFrequency.Weekly;
        // A value missing from the table gives FindIndex -1, which Math.Max turns into 0, so the
        // first entry (Daily) is selected.
        set => UpdateCheckFrequencyComboBox.SelectedIndex = Math.Max(0,
            Array.FindIndex(UpdateCheckFrequencies, choice => choice.Value == value));
    }

    /// <summary>
    /// Handed to the update check unchanged and may be null.
    /// </summary>
    public Action<DateTime>? SaveLastUpdateCheck { get; set; }

    private async void CheckNowButton_Click(object sender, RoutedEventArgs e)
    {
        // The button stays disabled while the check is awaited, so it cannot start a second check
        // in the meantime.
        CheckNowButton.IsEnabled = false;
        await UpdateCheck.CheckNowAsync(this, "Website Visitor", MainWindow.CurrentVersion,
            SaveLastUpdateCheck);
        CheckNowButton.IsEnabled = true;
    }

    /// <summary>
    /// These indices depend on the order of the tabs in the XAML.
    /// </summary>
    public void SelectSitesPage() => PagesTabControl.SelectedIndex = 0;

    public void SelectDisplayPage() => PagesTabControl.SelectedIndex = 1;

    private void CommitPendingEdit()
    {
        // Commits the current cell and its row, and leaves edit mode.
        SitesGrid.CommitEdit(DataGridEditingUnit.Row, true);
    }

    private void AddSite_Click(object sender, RoutedEventArgs e)
    {
        CommitPendingEdit();

        var entry = new SiteEntry();
        Sites.Add(entry);
        SitesGrid.SelectedItem = entry;
        SitesGrid.ScrollIntoView(entry);
    }

    private void RemoveSite_Click(object sender, RoutedEventArgs e)
    {
        CommitPendingEdit();

        // At least one site must remain; Normalize keeps the same rule for stored settings.
        if (Sites.Count <= 1)
        {
            MessageBox.Show(
                "There must be at least one site in the list.\nYou can edit this site by clicking the title or the address.",
                "Website Visitor",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            return;
        }

        // Nothing is removed when no row is selected.
        if (SitesGrid.SelectedItem is SiteEntry entry)
        {
            Sites.Remove(entry);
        }
    }

    private void MoveUp_Click(object sender, RoutedEventArgs e) => Move(-1);

    private void MoveDown_Click(object sender, RoutedEventArgs e) => Move(1);

    private void Move(int direction)
    {
        CommitPendingEdit();

        var index = SitesGrid.SelectedIndex;
        var target = index + direction;
        // SelectedIndex is -1 when nothing is selected. With three sites, moving index 2 down
        // gives target 3 and returns early; moving index 0 up gives -1 and also returns.
        if (index < 0 || target < 0 || target >= Sites.Count)
        {
            return;
        }
        Sites.Move(index, target);
        // Reselecting the moved entry lets repeated clicks keep moving the same site.
        SitesGrid.SelectedIndex = target;
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        CommitPendingEdit();
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Throws away the row edit in progress instead of committing it.
        SitesGrid.CancelEdit(DataGridEditingUnit.Row);
        DialogResult = false;
        Close();
    }

    private static int GetCheckedIndex(Panel panel)
    {
        for (var i = 0; i < panel.Children.Count; i++)
        {
            if (panel.Children[i] is RadioButton radioButton && radioButton.IsChecked == true)
            {
                return i;
            }
        }
        // When no radio button is checked, index 0 is returned.
        return 0;
    }

    private static void SetCheckedIndex(Panel panel, int index)
    {
        for (var i = 0; i < panel.Children.Count; i++)
        {
            if (panel.Children[i] is RadioButton radioButton)
            {
                // Every other radio button is unchecked. An index that matches no child leaves
                // them all unchecked, and the getter then reports 0.
                radioButton.IsChecked = i == index;
            }
        }
    }

    private void NumericTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Marking the event handled blocks any typed text that contains a character other than a
        // digit.
        e.Handled = !e.Text.All(char.IsDigit);
    }

    private static int ParseIntOrDefault(string text, int defaultValue)
    {
        return int.TryParse(text, out var value) ? value : defaultValue;
    }
}
