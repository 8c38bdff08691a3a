using System.Windows;

namespace WebsiteVisitor;

public partial class App : Application
{
}
