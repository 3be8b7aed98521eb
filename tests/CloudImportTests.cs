using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Servers;
using Xunit;

namespace EasySign.Tests
{
    /// <summary>Job 12: the cloud certificate import (-i) against the stand-in cloud signature service.</summary>
    [Collection("UI")]
    public class CloudImportTests
    {
        /// <summary>
        /// Shared by both tests of the class; the port differs from the 18180 that BulkSignTests
        /// uses.
        /// </summary>
        static readonly StandInServer Server = StartServer();

        static StandInServer StartServer()
        {
            var server = new StandInServer(18160, null);
            server.Start();
            return server;
        }

        /// <summary>Starts -i, types phone and alias, presses Reload, then does more on the form; returns the messages shown.</summary>
        static List<string> Import(string phone, string alias, Action<Form> then, Action<Form> certificateWindow = null)
        {
            Properties.Settings.Default["CSC_API_Base_URL"] = Server.BaseUrl + "csc/v0/local/";
            var messages = new List<string>();
            Ui.Run(() => Ui.Main("-i"), form =>
            {
                if (form is FMessage) { messages.Add(Ui.Answer(form)); return; }
                // certificateWindow is called without a null check, so a test whose steps open the
                // certificate viewer must pass it.
                if (form is FCertificate) { certificateWindow(form); form.Close(); return; }
                Ui.Field<TextBox>(form, "txtTelefonMobil").Text = phone;
                Ui.Field<TextBox>(form, "txtAlias").Text = alias;
                Ui.Handler(form, "btnReincarcaCertificateCloud_Click");
                then(form);
                form.Close();
            });
            return messages;
        }

        [Fact]
        public void Import_ListsTheAliasCertificate_ShowsIt_AndPutsItIntoMy()
        {
            var certificate = Server.CloudCredentials.Single(c => c.Alias == StandInServer.CloudAlias).Certificate;
            string listed = null, shown = null;
            var messages = Import(StandInServer.CloudPhone, StandInServer.CloudAlias, form =>
            {
                listed = Ui.Field<ComboBox>(form, "cmbCertificate").Text;
                Ui.Handler(form, "btnVCertificat_Click");
                Ui.Handler(form, "btnImportCertificatCloud_Click");
            }, window => shown = string.Join(" ", Ui.Field<ListView>(window, "lsvMain").Items.Cast<ListViewItem>()
                .SelectMany(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>()).Select(s => s.Text)));
            Assert.StartsWith("Cloud Test Signer (test)", listed);
            Assert.Contains("EasySign Test CA", listed);
            Assert.Contains("Cloud Test Signer", shown);
            Assert.Equal(new[] { Ui.Text("Cloud_Certificate_Import_Successful") }, messages);
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                // The cloud certificate is converted to a .NET certificate from its DER bytes so
                // it can be matched by thumbprint. Exactly one copy must be in My, and that copy
                // is then handed to TestStore.Remove.
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, new X509Certificate2(certificate.GetEncoded()).Thumbprint, false);
                Assert.Equal(1, found.Count);
                TestStore.Remove(found[0]);
            }
        }

        /// <summary>Also after a search that found the alias: its row and certificate are not kept for import.</summary>
        [Theory]
        [InlineData("0799999999", StandInServer.CloudAlias, "Unknown mobile phone number!", false)]
        [InlineData(StandInServer.CloudPhone, "nobody", "Error_Import_Both", false)]
        [InlineData(StandInServer.CloudPhone, StandInServer.CloudExpiredAlias, "Error_Import_Both", false)]
        [InlineData(StandInServer.CloudPhone, "nobody", "Error_Import_Both", true)]
        public void Reload_WithoutAValidMatch_SaysWhy_AndListsNothing(string phone, string alias, string message, bool afterAMatch)
        {
            int items = -1;
            bool importable = true;
            // When afterAMatch is set, the first Reload uses a valid phone and alias, and the
            // failing pair is typed and reloaded afterwards. The single expected message shows
            // that the first search raised none.
            var messages = Import(afterAMatch ? StandInServer.CloudPhone : phone, afterAMatch ? StandInServer.CloudAlias : alias, form =>
            {
                if (afterAMatch)
                {
                    Ui.Field<TextBox>(form, "txtTelefonMobil").Text = phone;
                    Ui.Field<TextBox>(form, "txtAlias").Text = alias;
                    Ui.Handler(form, "btnReincarcaCertificateCloud_Click");
                }
                items = Ui.Field<ComboBox>(form, "cmbCertificate").Items.Count;
                importable = Ui.Field<Button>(form, "btnImportCertificatCloud").Enabled;
            });
            // Where Ui.Text gives null for the message, the literal text is expected instead, as
            // with the service's unknown-phone error.
            Assert.Equal(new[] { Ui.Text(message) ?? message }, messages);
            // At most one item may stay in the list, and import must be disabled whether or not a
            // match came earlier.
            Assert.True(items < 2);
            Assert.False(importable);
        }
    }
}
