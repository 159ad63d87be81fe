/*
 * Supplies the settings tab control's content by building a new view instance for each known tab
 * name; an unknown name is logged as an error and yields null.
 */
using alroVel;
using EvriNia.Controls;

namespace EvriNia.Settings
{
  public class SettingsViewModel : TabControlViewModel
  {
    /// <summary>
    /// Only these four names are public constants; the general, bike and about tabs are matched by
    /// literal strings.
    /// </summary>
    public const string TAB_ACCOUNT = "tabAccount";
    public const string TAB_SUBSCRIPTION = "tabSubscription";
    public const string TAB_DOWNLOAD = "tabDownload";
    public const string TAB_CLOUD = "tabCloud";

    protected override object GetTabContent(string tabName)
    {
      switch (tabName)
      {
        case "tabGeneral":
          return new GeneralView();
        case TAB_ACCOUNT:
          return new UserAccountView();
        case "tabBike":
          return new Bike.BikeSelectView();
        case TAB_DOWNLOAD:
          return new Download.DownloadView();
        case TAB_CLOUD:
          return new CloudView();
        case TAB_SUBSCRIPTION:
          return new SubscriptionView();
        case "tabAbout":
          return new AboutView();
      }
      dravivioLogger.GetLogger(this).Error("Unknown tabName=" + tabName);
      return null;
    }
  }
}
