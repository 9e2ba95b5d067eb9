/*
 * Checks device configurations as MirevelDeviceConfig builds them. Every block of every configured
 * device type is turned to bytes and read back into a second config, and factory values are looked
 * for at fixed offsets. Buffers of the wrong length are fed in, whole configurations go through
 * XML with Xmler, and output templates are saved, loaded, matched by content and deleted.
 * AllConfiguredTypes and Block are the shared helpers. The template test works on the shared
 * ThisAppOutUserTactics.BlockOutput2Coll and the program's "out" folder, adding one template and
 * removing it at the end.
 */
using System;
using System.IO;
using System.Linq;
using SolteRex;
using Xunit;

namespace SolteRex.Tests
{
    /// <summary>
    /// A device configuration as MirevelDeviceModel builds it (new MirevelDeviceConfig(typ), from
    /// MirevelDeviceModelConst.GetBaseBlocks): its blocks as device bytes and as an XML file.
    /// </summary>
    public class DeviceConfigTests
    {
        // The blocks that go on the wire at the length OnRead gives rather than the table size.
        private static readonly DeviceBlockBaseTyp[] FreeLength =
        {
            DeviceBlockBaseTyp.Rs485, DeviceBlockBaseTyp.ShlsMars, DeviceBlockBaseTyp.OutputsMars,
            DeviceBlockBaseTyp.RcdMars, DeviceBlockBaseTyp.Outputs2, DeviceBlockBaseTyp.Outputs2Remote,
        };

        /// <summary>
        /// Takes the standalone types and every RS-485 child any of them lists; a null child list
        /// counts as empty, and Distinct keeps a child shared by several parents to a single pass.
        /// </summary>
        private static MirevelDeviceTyp[] AllConfiguredTypes()
        {
            var alone = MirevelDeviceModelConst.GetAloneDevices();
            var childs = alone.SelectMany(t => MirevelDeviceModelConst.GetChildsRs485(t) ?? new System.Collections.Generic.List<MirevelDeviceTyp>());
            return alone.Concat(childs).Distinct().ToArray();
        }

        /// <summary>
        /// First throws when the config has no block of that type, so a block missing from the copy
        /// fails the test instead of being skipped.
        /// </summary>
        private static DeviceBlockBase Block(MirevelDeviceConfig config, DeviceBlockBaseTyp typ)
        {
            return config.Blocks.First(b => b.Typ == typ);
        }

        [Fact]
        public void EveryBlockOfEveryDeviceGoesToBytesAndBack()
        {
            foreach (MirevelDeviceTyp typ in AllConfiguredTypes())
            {
                var config = new MirevelDeviceConfig(typ);
                // A second fresh config of the same type receives the bytes, so what is read back
                // is compared against a block that starts from factory values, not against the
                // same object.
                var copy = new MirevelDeviceConfig(typ);
                // The config is expected to hold exactly the blocks the base table names for the
                // type.
                Assert.Equal(MirevelDeviceModelConst.GetBaseBlocks(typ).Count, config.Blocks.Count);

                foreach (DeviceBlockBase block in config.Blocks)
                {
                    byte[] bytes = block.ToBuffer();
                    // Blocks in FreeLength skip the size check; every other block must serialize
                    // to exactly its table Size.
                    if (!FreeLength.Contains(block.Typ))
                        Assert.True(bytes.Length == block.Size, typ + " " + block.Typ + ": " + bytes.Length + " bytes, table " + block.Size);

                    DeviceBlockBase other = Block(copy, block.Typ);
                    // The round trip is judged on bytes: FromBuffer followed by ToBuffer must
                    // reproduce the source bytes exactly.
                    other.FromBuffer(bytes);
                    Assert.True(bytes.SequenceEqual(other.ToBuffer()), typ + " " + block.Typ + " differs after FromBuffer");
                }
            }
        }

        [Fact]
        public void FactoryDefaultsReachTheBytes()
        {
            var config = new MirevelDeviceConfig(MirevelDeviceTyp.STEMAX_MX840);

            // Voice: call time 300 s at offset 2; Mi: protocol V110 at offset 2, test period 600 s.
            Assert.Equal(300, BitConverter.ToUInt16(config.BlockVoice.ToBuffer(), 2));
            Assert.Equal((byte)MirevelProto.V110, config.BlockMi.ToBuffer()[2]);
            Assert.Equal(600, BitConverter.ToUInt16(config.BlockMi.ToBuffer(), 4));
            // The version block carries the device type it was made for.
            Assert.Equal((ushort)MirevelDeviceTyp.STEMAX_MX840, BitConverter.ToUInt16(config.BlockVersion.ToBuffer(), 8));
            // In factory state, every byte of the keys block after the first eight is expected to
            // be zero.
            Assert.All(config.BlockKeys2.ToBuffer().Skip(8), b => Assert.Equal(0, b));
        }

        [Fact]
        public void WronglySizedBufferIsIgnored()
        {
            var config = new MirevelDeviceConfig(MirevelDeviceTyp.STEMAX_MX840);
            // The phone set here is the marker: both calls below, with a buffer one byte short and
            // with null, are expected to leave it unchanged.
            config.BlockUsers.Users[0].Phone = "112";
            byte[] foreign = new MirevelDeviceConfig(MirevelDeviceTyp.STEMAX_MX840).BlockUsers.ToBuffer();

            config.BlockUsers.FromBuffer(foreign.Take(foreign.Length - 1).ToArray());
            config.BlockUsers.FromBuffer(null);
            Assert.Equal("112", config.BlockUsers.Users[0].Phone);

            // A short answer to the version read is taken; what it lacks reads as zero.
            config.BlockVersion.FromBuffer(new byte[] { 1, 9, 3, 0, 0, 0, 1 });
            // The four leading bytes 1, 9, 3, 0 form the version text, and the seventh byte, 1, is
            // expected as ProcRev.
            Assert.Equal("1.9.3.0", config.BlockVersion.ToString());
            Assert.Equal(1, config.BlockVersion.ProcRev);
            // DeviceTyp is read at offset 8 (see FactoryDefaultsReachTheBytes), past the seven
            // bytes given, so it comes out as Undefined.
            Assert.Equal(MirevelDeviceTyp.Undefined, config.BlockVersion.DeviceTyp);
            // A short RS-485 table fills the entries it holds and clears the rest.
            config.BlockRs485.Devices[5].Adr = 7;
            // An eight-byte head and then five bytes of data; their first byte, 3, is expected as
            // entry 0's address, while entry 5, set to 7 just before, lies past the data and must
            // read 0.
            config.BlockRs485.FromBuffer(new byte[8 + 5] { 0, 0, 0, 0, 0, 0, 0, 0, 3, 1, 1, 0, 0 });
            Assert.Equal(3, config.BlockRs485.Devices[0].Adr);
            Assert.Equal(0, config.BlockRs485.Devices[5].Adr);
        }

        [Fact]
        public void ConfigurationSavesToXmlAndLoadsWithEveryBlock()
        {
            // A GUID in the temp file name keeps parallel or repeated runs apart; the finally
            // deletes the file whether or not the checks pass.
            string file = Path.Combine(Path.GetTempPath(), "solterex-config-" + Guid.NewGuid() + ".xml");
            try
            {
                var config = new MirevelDeviceConfig(MirevelDeviceTyp.STEMAX_MX840);
                // Three edits in three different blocks, so the XML has to carry changed values
                // and not only factory ones.
                config.BlockUsers.Users[3].Pass = "4321";
                config.BlockVoice.Points[1].Phones[0] = "+78120000000";
                config.BlockVersion.Serial = 777;
                Assert.True(Xmler.SaveSerialize(file, config));

                var loaded = (MirevelDeviceConfig)Xmler.LoadSerialize(file, typeof(MirevelDeviceConfig));
                // Block order and types must survive the XML unchanged.
                Assert.Equal(config.Blocks.Select(b => b.Typ), loaded.Blocks.Select(b => b.Typ));
                foreach (DeviceBlockBase block in config.Blocks)
                    Assert.True(block.ToBuffer().SequenceEqual(Block(loaded, block.Typ).ToBuffer()), block.Typ + " differs after XML");
                Assert.Equal("4321", loaded.BlockUsers.Users[3].Pass);
                Assert.Equal(777u, loaded.BlockVersion.Serial);

                // A block the file lacks is added back with factory values.
                loaded.Blocks.Remove(loaded.BlockSms);
                // After the block is removed, CheckBlocksAfterDeserialize is expected to add it
                // back, and its bytes must match the untouched SMS block of the factory config.
                loaded.CheckBlocksAfterDeserialize();
                Assert.NotNull(loaded.BlockSms);
                Assert.Equal(config.BlockSms.ToBuffer(), loaded.BlockSms.ToBuffer());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void OutputTemplatesSaveLoadAndAreFoundByContent()
        {
            // The collection is shared static state, so the test removes its own template at the
            // end.
            var templates = ThisAppOutUserTactics.BlockOutput2Coll;
            string dir = Path.Combine(SLibX.DirName, "out");
            // The built-in templates lead the list and are written to the program folder.
            Assert.Equal(new[] { "Не настроена", "Технологическая", OutputTactic.Siren.ToText(), "Неисправность",
                "Пожар ПЦН", "Неисправность ПЦН", "Тревога" }, templates.Take(7).Select(t => t.TacticName));
            Assert.True(File.Exists(Path.Combine(dir, "Тревога.xml")));

            var night = new DeviceBlockOutput2();
            night.Factory();
            night.ApplyTactic(OutputTactic.UserReaction);
            night.EvActivation[0] = (ushort)EventCode2.Alarm_Fire;
            night.EvDeactivationAlways[0] = (ushort)EventCode2.ResetPCN;
            night.TacticName = "Ночной режим";
            // The saved file is named after TacticName, as the existence check below shows.
            ThisAppOutUserTactics.Output2ConfigSave(night);
            Assert.True(File.Exists(Path.Combine(dir, "Ночной режим.xml")));

            // A name not built in is taken from its file.
            ThisAppOutUserTactics.LoadOutUserTacticCreateIfNotExist("Ночной режим");
            // Loading a name that is not built in is expected to append the template to the end of
            // the collection.
            DeviceBlockOutput2 loaded = templates.Last();
            Assert.NotSame(night, loaded);
            Assert.Equal(night.EvActivation, loaded.EvActivation);

            // Found by content, whichever slots the events sit in.
            var output = new DeviceBlockOutput2();
            output.Factory();
            output.ApplyTactic(OutputTactic.UserReaction);
            // Slots 3 and 5, not the 0 and 0 used when saving, so the match must not depend on
            // slot positions.
            output.EvActivation[3] = (ushort)EventCode2.Alarm_Fire;
            output.EvDeactivationAlways[5] = (ushort)EventCode2.ResetPCN;
            Assert.Equal("Ночной режим", ThisAppOutUserTactics.GetTemplateNameBySettings(MirevelDeviceTyp.STEMAX_MX840, output));
            // The next two checks expect the lookup to name Siren's opposite case:
            // ApplyTactic(Siren) gives UserReaction's text, and resetting only Tactic to
            // UserReaction gives Siren's.
            output.ApplyTactic(OutputTactic.Siren);
            Assert.Equal(OutputTactic.UserReaction.ToText(), ThisAppOutUserTactics.GetTemplateNameBySettings(MirevelDeviceTyp.STEMAX_MX840, output));
            output.Tactic = OutputTactic.UserReaction;
            Assert.Equal(OutputTactic.Siren.ToText(), ThisAppOutUserTactics.GetTemplateNameBySettings(MirevelDeviceTyp.STEMAX_MX840, output));

            // Deletion must take the template out of both the collection and the folder.
            ThisAppOutUserTactics.Output2ConfigDelete(loaded);
            Assert.DoesNotContain(loaded, templates);
            Assert.False(File.Exists(Path.Combine(dir, "Ночной режим.xml")));
        }
    }
}
