using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Ixsavik.Shared;

/// <summary>A small window with the program's name, version, copyright and website.</summary>
public class AboutWindow : Window
{
    public AboutWindow(string programName, string version, int firstYear)
    {
        Title = $"About {programName}";
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        // The shown address and the one opened on click come from the same call, so they always
        // match; failures to open are reported by the shared handler.
        var website = new Hyperlink(new Run(AppWebsite.SoftwarePageUrl(programName)));
        website.Click += (_, _) => HyperlinkUtilities.OpenLink(AppWebsite.SoftwarePageUrl(programName));
        // Being both default and cancel, the button answers Enter and Escape alike.
        var okButton = new Button { Content = "OK", Width = 80, IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right };
        okButton.Click += (_, _) => Close();

        var panel = new StackPanel { Margin = new Thickness(16) };
        panel.Children.Add(new TextBlock { Text = programName, FontSize = 18, FontWeight = FontWeights.Bold });
        panel.Children.Add(new TextBlock { Text = $"Version {version}", Margin = new Thickness(0, 8, 0, 0) });
        // The end year is read from the clock when the window is built.
        panel.Children.Add(new TextBlock { Text = $"Copyright © {firstYear}-{DateTime.Now.Year} Ixsavik" });
        panel.Children.Add(new TextBlock(website) { Margin = new Thickness(0, 8, 0, 16) });
        panel.Children.Add(okButton);
        Content = panel;
    }
}
