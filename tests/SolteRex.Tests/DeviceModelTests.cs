/*
 * Tests the device list's models with no panel attached, each in its own throwaway program folder.
 * The constructor points SLibX.DirName at a new temp directory and Dispose puts the old value
 * back, so saved models (devices/[serial].xml), templates and import files all land there.
 * Partitions and RS-485 peripherals are added as the tree adds them: an approval call first hands
 * out the partition and address, then the add call uses them. Refusals are checked through
 * WindowMessageBox.LastMessage, compared against texts built from the application's string
 * resources.
 */
using System;
using System.IO;
using System.Windows;
using SLib;
using SolteRex;
using Xunit;

// The program folder (SLibX.DirName) and the last message box text are process-wide, so the test
// classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolteRex.Tests
{
    /// <summary>
    /// The device list as the program keeps it: MirevelDeviceManager makes and stores the models
    /// (devices/[serial].xml in the program folder), the tree's add/search/template steps act on them.
    /// Each test starts with an empty program folder.
    /// </summary>
    public class DeviceModelTests : IDisposable
    {
        /// <summary>
        /// The panel type most tests use; the template refusal test pairs it with an STEMAX_MX820
        /// source so the types differ.
        /// </summary>
        const MirevelDeviceTyp Panel = MirevelDeviceTyp.STEMAX_MX810;
        /// <summary>
        /// The key in the form KeyTextGet returns; KeyIsStoredOnceOnly sets it in lower case with
        /// spaces and expects this form back.
        /// </summary>
        const string Key = "01A2B3C4D5E6F708";

        /// <summary>
        /// The program folder as it was before the test, restored in Dispose.
        /// </summary>
        readonly string _programDir;

        public DeviceModelTests()
        {
            _programDir = SLibX.DirName;
            // xUnit makes a new instance for each test, and the GUID gives each of them a separate
            // folder.
            SLibX.DirName = Path.Combine(Path.GetTempPath(), "solterex-model-" + Guid.NewGuid());
            Directory.CreateDirectory(SLibX.DirName);
        }

        public void Dispose()
        {
            // The recursive delete takes whatever the test wrote (devices, templates, import file)
            // before the old folder is restored.
            Directory.Delete(SLibX.DirName, true);
            SLibX.DirName = _programDir;
        }

        static string Res(string key) => Application.Current.FindResource(key).ToString();

        // The tree's "add partition": the model gives the first free partition and address.
        static MirevelDeviceModel AddPartition(MirevelDeviceModel panel, MirevelDeviceTyp typ)
        {
            // The call must succeed before AddRazdel; its partition and address go straight into
            // the add.
            Assert.True(panel.GetRazdelAddApproval(out int razdel, out int addr, out _, out _));
            return panel.AddRazdel(typ, razdel, addr);
        }

        [Fact]
        public void PanelGetsPartitionAndPeripheralOnItsRs485()
        {
            var manager = new MirevelDeviceManager();
            // With both flags true the model's file exists right after Add, as the next line
            // checks.
            MirevelDeviceModel panel = manager.Add(Panel, 1001, true, true);
            Assert.True(File.Exists(Path.Combine(SLibX.DirName, "devices", "1001.xml")));

            MirevelDeviceModel keypad = AddPartition(panel, MirevelDeviceTyp.RemoteControlZone);
            // Besides the address, this call gives the count of free addresses, asserted as 15
            // below.
            Assert.True(panel.GetRcdAddSkpApproval(out int addr, out int free, out _));
            MirevelDeviceModel relay = panel.AddRcd(MirevelDeviceTyp.Relay8Rs, 0, addr, false);
            // BlockRs485 is read below only after this call, which brings the added keypad and
            // relay into it.
            panel.SetRs485();

            // The keypad takes partition 1 at address 1, and the relay, added after it, takes
            // address 2.
            Assert.Equal((1, 1, 2, 15), (keypad.Razdel, keypad.Addr, relay.Addr, free));
            var line = panel.Config.BlockRs485.Devices;
            // Entry 0 is the panel itself, then the devices by partition (shifted by the panel's own one).
            Assert.Equal((2, 1, MirevelDeviceTyp.Relay8Rs), (line[1].Adr, line[1].Razdel, line[1].Code));
            // The relay, added with partition 0, shows as partition 1 and sits before the keypad,
            // whose partition 1 shows as 2.
            Assert.Equal((1, 2, MirevelDeviceTyp.RemoteControlZone), (line[2].Adr, line[2].Razdel, line[2].Code));
        }

        [Fact]
        public void SixteenthPartitionIsRefused()
        {
            MirevelDeviceModel panel = new MirevelDeviceManager().Add(Panel, 1002, false, true);
            // Fifteen partitions fill the panel, so the sixteenth approval asked for next fails.
            for (int i = 0; i < 15; i++) AddPartition(panel, MirevelDeviceTyp.RemoteControlZone);

            Assert.False(panel.GetRazdelAddApproval(out _, out _, out _, out _));
            // The refusal joins the two resource texts with ", ".
            Assert.Equal(Res("sectionCannotAdd") + ", " + Res("partNoAddAllBusy"), WindowMessageBox.LastMessage);
        }

        [Fact]
        public void KeyIsStoredOnceOnly()
        {
            MirevelDeviceModel panel = new MirevelDeviceManager().Add(Panel, 1003, false, true);
            // Lower case and spaces are accepted; the key is stored in the form of Key.
            panel.KeyTextSet(0, "01a2 b3c4 d5e6 f708");
            panel.KeyTextSet(5, Key);

            Assert.Equal(Key, panel.KeyTextGet(0));
            Assert.Equal("", panel.KeyTextGet(5));
            // The message counts slots from 1: the key sits at index 0, so it names slot 1.
            Assert.Equal(Res("keySameImpossible") + " 1 " + Res("keySameImpossible2"), WindowMessageBox.LastMessage);
        }

        [Fact]
        public void SavedDevicesLoadBackAndDeletedOneIsGone()
        {
            var manager = new MirevelDeviceManager();
            MirevelDeviceModel panel = manager.Add(Panel, 1004, true, true);
            manager.Add(Panel, 1005, true, true);
            // A serial already in the list gives null instead of a second model.
            Assert.Null(manager.Add(Panel, 1004, true, true));
            // The key is set on the partition so the reload can be checked for it.
            AddPartition(panel, MirevelDeviceTyp.RemoteControlZone).KeyTextSet(3, Key);
            panel.ObjName = "Склад";
            manager.Save();
            // The manager loaded next finds only serial 1004, so Delete removes 1005's saved file
            // and not just the list entry.
            manager.Delete(1005);

            var loaded = new MirevelDeviceManager();
            MirevelDeviceModel back = Assert.Single(loaded.Models);
            Assert.Equal((1004u, "Склад", Panel), (back.Serial, back.ObjName, back.Typ));
            // After loading, the partition links back to its panel object through DeviceSti.
            Assert.Same(back, back.Devices[0].DeviceSti);
            Assert.Equal(Key, back.Devices[0].KeyTextGet(3));
        }

        [Fact]
        public void PartitionTemplateGoesToAnotherPanelOfItsType()
        {
            var manager = new MirevelDeviceManager();
            MirevelDeviceModel source = manager.Add(Panel, 1006, false, true);
            MirevelDeviceModel target = manager.Add(Panel, 1007, false, true);
            source.KeyTextSet(2, Key);
            source.KeyOwners[2] = "Охранник";
            // As the templates window saves: the name and kind go into the model first.
            source.TemplateName = "Офис";
            source.TemplateTyp = DeviceTreeItemTyp.Razdel;
            // Saved under the panel type and the Razdel kind; the Search below uses a new manager
            // of the same type and kind, so it reads the template back from disk by name.
            new MirevelTemplatesManager(Panel, DeviceTreeItemTyp.Razdel).Save(source);

            MirevelDeviceModel template = new MirevelTemplatesManager(Panel, DeviceTreeItemTyp.Razdel).Search("Офис");
            target.ApplyTemplate(template, DeviceTreeItemTyp.Razdel);

            Assert.Equal(Key, target.KeyTextGet(2));
            Assert.Equal("Охранник", target.KeyOwners[2]);
            // IsDirty marks the keys block as changed by the template.
            Assert.True(target.Config.BlockKeys.IsDirty);
        }

        [Fact]
        public void TemplateOfAnotherDeviceTypeIsRefused()
        {
            var manager = new MirevelDeviceManager();
            MirevelDeviceModel source = manager.Add(MirevelDeviceTyp.STEMAX_MX820, 1008, false, true);
            MirevelDeviceModel target = manager.Add(Panel, 1009, false, true);
            source.KeyTextSet(0, Key);
            source.TemplateTyp = DeviceTreeItemTyp.Razdel;

            // The template's STEMAX_MX820 type differs from the target's, so nothing is applied
            // and key 0 stays empty.
            target.ApplyTemplate(source, DeviceTreeItemTyp.Razdel);

            Assert.Equal(Res("templDevWrong"), WindowMessageBox.LastMessage);
            Assert.Equal("", target.KeyTextGet(0));
        }

        [Fact]
        public void ImportFileListsTheSerialsOfItsTypes()
        {
            string file = Path.Combine(SLibX.DirName, "devices.xml");
            File.WriteAllText(file,
                "<list>" +
                "<listitem Type=\"SPI.AXD.2M\"><var name=\"DeviceID\">00120</var></listitem>" +
                "<listitem Type=\"SPI.AXD.2M\"><var name=\"Name\">без номера</var></listitem>" +
                "<listitem Type=\"PAR.AXD.2M\"><var name=\"PID\">120</var></listitem>" +
                "</list>");
            var config = new ImportConfig();
            // This program offers no file names of its own types (only the three old models get one).
            Assert.Empty(config.ImportTypeList);
            // The name-to-type mapping is added by hand so the file's SPI.AXD.2M items count.
            config.ImportTypeList.Add(new ImportType("SPI.AXD.2M", MirevelDeviceTyp.AXD_2M));
            config.Path = file;
            config.LoadDevicesXml();

            // Only the first item gives a serial: the second has no DeviceID and the third is
            // another type. Its DeviceID 00120 comes back as 120.
            Assert.Equal("120", Assert.Single(config.ImportTypeList[0].ImportSerialList).Serial);
        }

        [Fact]
        public void BrokenImportFileIsReported()
        {
            string file = Path.Combine(SLibX.DirName, "devices.xml");
            // The XML is cut off, so loading fails, NodeList stays null and the message reports
            // it.
            File.WriteAllText(file, "<list><listitem>");
            var config = new ImportConfig { Path = file };
            config.LoadDevicesXml();

            Assert.Null(config.NodeList);
            Assert.StartsWith("Загрузка списка устройств из devices.xml не завершена: ", WindowMessageBox.LastMessage);
        }
    }
}
