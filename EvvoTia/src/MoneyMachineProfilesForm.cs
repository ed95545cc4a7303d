/*
 * Dialog that lists Money Machine profiles and lets the user delete the ones whose boxes are
 * checked. The constructor starts an asynchronous fetch through the connection's manager. The
 * callback passes the response text to the global settings loader, then fills the list with every
 * loaded profile whose UserId is not -1. Deleting sends one request per checked row and removes
 * that row at once, without waiting for the server's reply.
 */
using System;
using System.Windows.Forms;

namespace EvvoTia
{
  public partial class MoneyMachineProfilesForm : Form
  {
    private readonly CyleNia.TIProData.Interfaces.IConnectionMaster _connectionMaster;
    private CyleNia.TIProData.MoneyMachineManager _moneyMachineManager;

    public MoneyMachineProfilesForm(CyleNia.TIProData.Interfaces.IConnectionMaster connectionMaster)
    {
      InitializeComponent();
      _connectionMaster = connectionMaster;
      _moneyMachineManager = connectionMaster.MoneyMachineManager;
      GetMoneyMachineProfiles();
    }

    private void GetMoneyMachineProfiles()
    {
      _moneyMachineManager.GetAllProfiles(profilesResponse =>
      {
        LoadMoneyMachineProfiles(profilesResponse);
      });
    }

    private void LoadMoneyMachineProfiles(string profilesMessage)
    {
      // The fetch callback may run off the UI thread, so both the global load and the list filling
      // are marshalled onto the form's thread.
      CyleNia.TIProGUI.MiscHelper.InvokeIfRequired(this, () =>
      {
        CyleNia.TIProData.GlobalDataSettings.LoadMoneyMachineProfiles(profilesMessage);
        foreach (var profile in CyleNia.TIProData
          .GlobalDataSettings.MoneyMachineProfilesRoot.Profiles.FindAll(x => x.UserId != -1))
        {
          ListViewItem item = new ListViewItem(profile.Name);
          // The profile Id kept in Tag is the value buttonDelete_Click later sends to
          // DeleteProfile.
          item.Tag = profile.Id;
          // The "[FAKE STRATEGY]" marker is stripped for display only; the stored description is
          // unchanged.
          item.SubItems.Add(profile.Description.Replace("[FAKE STRATEGY]", ""));
          item.SubItems.Add(profile.Created.ToString());
          item.SubItems.Add(profile.Updated.ToString());
          item.SubItems.Add(profile.IsDefault.ToString());
          listViewProfiles.Items.Add(item);
        }
      });
    }

    private void buttonDelete_Click(object sender, EventArgs e)
    {
      if (listViewProfiles.CheckedItems.Count > 0)
      {
        DialogResult result = MessageBox.Show("Delete the selected profiles?", "CyleNia", MessageBoxButtons.YesNo);

        if (result == DialogResult.Yes)
        {
          foreach (ListViewItem item in listViewProfiles.CheckedItems)
          {
            deleteProfile(item.Tag.ToString());
            listViewProfiles.Items.Remove(item);
          }
          MessageBox.Show("Profiles deleted.", "CyleNia");
          return;
        }
      }
      // Reached both when nothing is checked and when the user answers No.
      MessageBox.Show("No Profiles deleted.", "CyleNia");
    }

    private void deleteProfile(string id)
    {
      // The reply is ignored, so a failed delete on the server still leaves the row removed from
      // the list.
      _moneyMachineManager.DeleteProfile(id, profileResponse =>
      {
      });
    }

    private void buttonClose_Click(object sender, EventArgs e)
    {
      Close();
    }
  }
}
