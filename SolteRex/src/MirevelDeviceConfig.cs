/*
 * Holds one device's configuration as a list of blocks, each identified by its DeviceBlockBaseTyp
 * value, and exposes each kind of block through a typed property that scans that list. The
 * constructor that takes a model asks MirevelDeviceModelConst.GetBaseBlocks which block kinds the
 * model has. CreateBlock then builds each one, stamps it with the device type, resets it to
 * defaults and appends it. A configuration read from XML is built by the parameterless constructor
 * and filled through Blocks and Typ. It should then go through CheckBlocksAfterDeserialize, which
 * adds missing blocks, fills per-block defaults and applies model-specific additions and removals.
 * _blocks and _typ are the only state, and every lookup depends on _blocks being assigned first.
 */
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Collections.Generic;
namespace SolteRex
{
	/// <summary>
	/// Класс описывающий устройство и содержащий все блоки,содержащиеся в нем.
	/// </summary>
	public class MirevelDeviceConfig
	{

		/// <summary>
		/// Список блоков содержащихся в устройстве
		/// </summary>
		private ObservableCollection<DeviceBlockBase> _blocks = null;
		/// <summary>
		/// Serialized list of every block. The typed Block* accessors below are [XmlIgnore] views
		/// over this list, so it is the only part of the block data that reaches XML. The
		/// parameterless constructor leaves it null until the serializer or a caller assigns it,
		/// and every lookup here dereferences it.
		/// </summary>
		public ObservableCollection<DeviceBlockBase> Blocks {
			// Returns the field itself, so anything a caller adds to or removes from this
			// collection changes what the typed accessors and GetBlock see.
			get { return _blocks; }
			// Assigning a list performs no check for duplicate Typ values, missing base blocks or
			// null entries. Missing base blocks are only added later by
			// CheckBlocksAfterDeserialize, and a null entry makes every later scan throw when its
			// Typ is read.
			set { _blocks = value; }
		}

		//----------------------------------------------------------------

		private MirevelDeviceTyp _typ = MirevelDeviceTyp.undefined;

		/// <summary>
		/// Блок версии ПО.
		/// </summary>
		[XmlIgnore]
		public DeviceBlockVersion BlockVersion
		{
			// The getter returns null when the device has no Version block. A block of the same
			// Typ but another class makes the cast throw InvalidCastException. Every typed
			// accessor below behaves the same way.
			get { return (DeviceBlockVersion)GetBlock(DeviceBlockBaseTyp.Version); }
			// The setter only replaces a block of the same Typ that is already in the list. If
			// there is none, the value is dropped silently, because SetBlock reports this through
			// a return value that is ignored here.
			set { SetBlock(value); }
		}

		// ----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockRs485 BlockRs485
		{
			// Each typed accessor scans Blocks from the start on every call. Code that reads
			// several fields of one block in a row can keep the returned block in a local instead
			// of looking it up again.
			get { return (DeviceBlockRs485)GetBlock(DeviceBlockBaseTyp.Rs485); }
			set { SetBlock(value); }
		}

		// ----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockKeys BlockKeys
		{
			// Keys, Keys2, KeysMars and TranscodKeys are separate Typ values. A device can hold
			// any of them side by side, and each accessor returns only the block whose Typ matches
			// its own member exactly.
			get { return (DeviceBlockKeys)GetBlock(DeviceBlockBaseTyp.Keys); }
			set { SetBlock(value); }
		}

		// ----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockRcd BlockRcd
		{
			get { return (DeviceBlockRcd)GetBlock(DeviceBlockBaseTyp.Rcd); }
			set { SetBlock(value); }
		}

		// ----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockShls BlockShls
		{
			get { return (DeviceBlockShls)GetBlock(DeviceBlockBaseTyp.Shls); }
			set { SetBlock(value); }
		}
		// ----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockData BlockData
		{
			get { return (DeviceBlockData)GetBlock(DeviceBlockBaseTyp.Data); }
			set { SetBlock(value); }
		}

		// ----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockSms BlockSms
		{
			get { return (DeviceBlockSms)GetBlock(DeviceBlockBaseTyp.Sms); }
			set { SetBlock(value); }
		}

		// ----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockVoice BlockVoice
		{
			get { return (DeviceBlockVoice)GetBlock(DeviceBlockBaseTyp.Voice); }
			set { SetBlock(value); }
		}
		// ----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockMi BlockMi
		{
			get { return (DeviceBlockMi)GetBlock(DeviceBlockBaseTyp.Mi); }
			set { SetBlock(value); }
		}
		// ----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockMi2 BlockMi2
		{
			get { return (DeviceBlockMi2)GetBlock(DeviceBlockBaseTyp.Mi2); }
			set { SetBlock(value); }
		}

		// ----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockSti BlockSti
		{
			get { return (DeviceBlockSti)GetBlock(DeviceBlockBaseTyp.Sti); }
			set { SetBlock(value); }
		}

		// ----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockLog BlockLog
		{
			get { return (DeviceBlockLog)GetBlock(DeviceBlockBaseTyp.Log); }
			set { SetBlock(value); }
		}

		// ----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockSchedules BlockSchedules
		{
			get { return (DeviceBlockSchedules)GetBlock(DeviceBlockBaseTyp.Schedules); }
			set { SetBlock(value); }
		}

		// ----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockPower BlockPower
		{
			get { return (DeviceBlockPower)GetBlock(DeviceBlockBaseTyp.Power); }
			set { SetBlock(value); }
		}

		// ----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockSoftwdt BlockSoftwdt
		{
			get { return (DeviceBlockSoftwdt)GetBlock(DeviceBlockBaseTyp.Softwdt); }
			set { SetBlock(value); }
		}

		// ----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockEgts BlockEgts
		{
			get { return (DeviceBlockEgts)GetBlock(DeviceBlockBaseTyp.Egts); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockTamper BlockTamper
		{
			get { return (DeviceBlockTamper)GetBlock(DeviceBlockBaseTyp.Tamper); }
			set { SetBlock(value); }
		}

		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockMiMars BlockMiMars
		{
			get { return (DeviceBlockMiMars)GetBlock(DeviceBlockBaseTyp.MiMars); }
			set { SetBlock(value); }
		}

		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockKeysMars BlockKeysMars
		{
			get { return (DeviceBlockKeysMars)GetBlock(DeviceBlockBaseTyp.KeysMars); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockSibTrack BlockSibTrack
		{
			get { return (DeviceBlockSibTrack)GetBlock(DeviceBlockBaseTyp.SibTrack); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockSibTrack2 BlockSibTrack2
		{
			get { return (DeviceBlockSibTrack2)GetBlock(DeviceBlockBaseTyp.SibTrack2); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockDns BlockDns
		{
			get { return (DeviceBlockDns)GetBlock(DeviceBlockBaseTyp.Dns); }
			set { SetBlock(value); }
		}

		[XmlIgnore]
		public DeviceBlockDns2 BlockDns2
		{
			// Dns and Dns2 are matched by separate Typ values, so this accessor never falls back
			// to the Dns block when Dns2 is absent. It returns null instead.
			get { return (DeviceBlockDns2)GetBlock(DeviceBlockBaseTyp.Dns2); }
			set { SetBlock(value); }
		}

		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockOutputs BlockOutputs
		{
			get { return (DeviceBlockOutputs)GetBlock(DeviceBlockBaseTyp.Outputs); }
			set { SetBlock(value); }
		}

		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockUsers BlockUsers
		{
			get { return (DeviceBlockUsers)GetBlock(DeviceBlockBaseTyp.Users); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockPartite BlockPartite
		{
			get { return (DeviceBlockPartite)GetBlock(DeviceBlockBaseTyp.Partite); }
			set { SetBlock(value); }
		}

		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockPartite2 BlockPartite2
		{
			get { return (DeviceBlockPartite2)GetBlock(DeviceBlockBaseTyp.Partite2); }
			set { SetBlock(value); }
		}

		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockPartite3 BlockPartite3
		{
			get { return (DeviceBlockPartite3)GetBlock(DeviceBlockBaseTyp.Partite3); }
			set { SetBlock(value); }
		}

		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockRelays BlockRelays
		{
			get { return (DeviceBlockRelays)GetBlock(DeviceBlockBaseTyp.Relays); }
			set { SetBlock(value); }
		}
		[XmlIgnore]
		public DeviceBlockRelays2 BlockRelays2
		{
			// Relays, Relays2 and RelaysPanel are distinct Typ values with distinct classes. A
			// block of one kind is never reachable through another kind's accessor.
			get { return (DeviceBlockRelays2)GetBlock(DeviceBlockBaseTyp.Relays2); }
			set { SetBlock(value); }
		}

		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockCalibr BlockCalibr
		{
			get { return (DeviceBlockCalibr)GetBlock(DeviceBlockBaseTyp.Calibr); }
			set { SetBlock(value); }
		}

		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockDvn BlockDvn
		{
			get { return (DeviceBlockDvn)GetBlock(DeviceBlockBaseTyp.Dvn); }
			set { SetBlock(value); }
		}

		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockPass BlockPass
		{
			get { return (DeviceBlockPass)GetBlock(DeviceBlockBaseTyp.Pass); }
			set { SetBlock(value); }
		}

		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockStrings BlockStrings
		{
			get { return (DeviceBlockStrings)GetBlock(DeviceBlockBaseTyp.Strings); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockDvn2 BlockDvn2
		{
			get { return (DeviceBlockDvn2)GetBlock(DeviceBlockBaseTyp.Dvn2); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockDvn3 BlockDvn3
		{
			get { return (DeviceBlockDvn3)GetBlock(DeviceBlockBaseTyp.Dvn3); }
			set { SetBlock(value); }
		}

		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockDvn4 BlockDvn4
		{
			get { return (DeviceBlockDvn4)GetBlock(DeviceBlockBaseTyp.Dvn4); }
			set { SetBlock(value); }
		}

		//-----------------------------------------------------------------

		[XmlIgnore]
		public DeviceBlockDvnZe BlockDvnZe
		{
			get { return (DeviceBlockDvnZe)GetBlock(DeviceBlockBaseTyp.DvnZe); }
			set { SetBlock(value); }
		}


		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockKeysTransCod BlockKeysTransCod
		{
			// The accessor name differs from the enum member it reads, TranscodKeys. Search by the
			// enum member when tracing where this block is created.
			get { return (DeviceBlockKeysTransCod)GetBlock(DeviceBlockBaseTyp.TranscodKeys); }
			// Like the getter, the setter matches on the Typ carried by the assigned block. The
			// value must therefore report TranscodKeys as its Typ to replace the existing block.
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockKts BlockKts
		{
			get { return (DeviceBlockKts)GetBlock(DeviceBlockBaseTyp.Kts); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockShlsMars BlockShlsMars
		{
			get { return (DeviceBlockShlsMars)GetBlock(DeviceBlockBaseTyp.ShlsMars); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockRelaysPanel BlockRelaysPanel
		{
			get { return (DeviceBlockRelaysPanel)GetBlock(DeviceBlockBaseTyp.RelaysPanel); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockTamperMars BlockTamperMars
		{
			get { return (DeviceBlockTamperMars)GetBlock(DeviceBlockBaseTyp.TamperMars); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockOutputsMars BlockOutputsMars
		{
			get { return (DeviceBlockOutputsMars)GetBlock(DeviceBlockBaseTyp.OutputsMars); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockRcdMars BlockRcdMars
		{
			get { return (DeviceBlockRcdMars)GetBlock(DeviceBlockBaseTyp.RcdMars); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockPassMars BlockPassMars
		{
			get { return (DeviceBlockPassMars)GetBlock(DeviceBlockBaseTyp.PassMars); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockSn BlockSn
		{
			get { return (DeviceBlockSn)GetBlock(DeviceBlockBaseTyp.Sn); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockSmku BlockSmku
		{
			get { return (DeviceBlockSmku)GetBlock(DeviceBlockBaseTyp.Smku); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockTelecom BlockTelecom
		{
			get { return (DeviceBlockTelecom)GetBlock(DeviceBlockBaseTyp.Telecom); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockEth BlockEth
		{
			get { return (DeviceBlockEth)GetBlock(DeviceBlockBaseTyp.Eth); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockEth2 BlockEth2
		{
			get { return (DeviceBlockEth2)GetBlock(DeviceBlockBaseTyp.Eth2); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockWifi BlockWifi
		{
			get { return (DeviceBlockWifi)GetBlock(DeviceBlockBaseTyp.Wifi); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockPresence BlockPresence
		{
			get { return (DeviceBlockPresence)GetBlock(DeviceBlockBaseTyp.Presence); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockTranzit BlockTranzit
		{
			get { return (DeviceBlockTranzit)GetBlock(DeviceBlockBaseTyp.Tranzit); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockKeys2 BlockKeys2
		{
			get { return (DeviceBlockKeys2)GetBlock(DeviceBlockBaseTyp.Keys2); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockOutputs2 BlockOutputs2
		{
			get { return (DeviceBlockOutputs2)GetBlock(DeviceBlockBaseTyp.Outputs2); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockOutputs2Remote BlockOutputs2Remote
		{
			// Outputs2Remote is separate from Outputs2 and Outputs. CheckBlocksAfterDeserialize
			// runs UpdateTacticItems only for Outputs and OutputsMars, so this block gets no such
			// post-load step here.
			get { return (DeviceBlockOutputs2Remote)GetBlock(DeviceBlockBaseTyp.Outputs2Remote); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------

		[XmlIgnore]
		public DeviceBlockDallas BlockDallas
		{
			get { return (DeviceBlockDallas)GetBlock(DeviceBlockBaseTyp.Dallas); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockTelem BlockTelem
		{
			get { return (DeviceBlockTelem)GetBlock(DeviceBlockBaseTyp.Telem); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockTelemEx BlockTelemEx
		{
			get { return (DeviceBlockTelemEx)GetBlock(DeviceBlockBaseTyp.TelemEx); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------
		[XmlIgnore]
		public DeviceBlockDvnEx BlockDvnEx
		{
			get { return (DeviceBlockDvnEx)GetBlock(DeviceBlockBaseTyp.DvnEx); }
			set { SetBlock(value); }
		}
		[XmlIgnore]
		public DeviceBlockShlsRemote BlockShlsRemote
		{
			// ShlsRemote is looked up independently of Shls and ShlsMars. A model whose base list
			// lacks it returns null here even when the other Shls blocks exist.
			get { return (DeviceBlockShlsRemote)GetBlock(DeviceBlockBaseTyp.ShlsRemote); }
			set { SetBlock(value); }
		}
		[XmlIgnore]
		public DeviceBlockTelemEasy BlockTelemEasy
		{
			// TelemEasy, like Telem and TelemEx, has its own case in CreateBlock. A new accessor
			// added to this class needs a matching case there, or creating that block throws.
			get { return (DeviceBlockTelemEasy)GetBlock(DeviceBlockBaseTyp.TelemEasy); }
			set { SetBlock(value); }
		}
		//-----------------------------------------------------------------

		public MirevelDeviceTyp Typ
		{
			// The model type drives which base blocks CheckBlocksAfterDeserialize expects and what
			// ToString shows. It has no XmlIgnore, so the serializer writes and reads it along
			// with Blocks.
			get { return _typ; }
			// Storing a new type rebuilds nothing and re-stamps no block. Blocks keep the type
			// they were created with until the next CheckBlocksAfterDeserialize adds any newly
			// required blocks for the new model.
			set { _typ = value; }
		}



		//-----------------------------------------------------------------
		public MirevelDeviceConfig()
		{

		}

		/// <summary>
		/// Builds a fresh configuration holding every base block of the model, each reset to
		/// factory defaults. The type is stored before InitBlocks runs, and InitBlocks then stamps
		/// it into each block.
		/// </summary>
		public MirevelDeviceConfig(MirevelDeviceTyp typ)
		{
			_typ = typ;
			// The collection must exist before InitBlocks runs, because InitBlocks clears it and
			// CreateBlock appends to it.
			_blocks = new ObservableCollection<DeviceBlockBase>();
			// If CreateBlock throws for a block kind without a case, the constructor fails and the
			// blocks created before it are lost with the object.
			InitBlocks(typ);
		}

		//-----------------------------------------------------------------
		public override string ToString()
		{
			// The text depends only on the stored model type, through MirevelDeviceInfo. Two
			// configurations of the same model print the same string whatever their blocks hold.
			return String.Format("{0}", new MirevelDeviceInfo(_typ));
		}

		//-----------------------------------------------------------------
		private void InitBlocks(MirevelDeviceTyp typDevice)
		{
			// Clearing first makes a repeated call rebuild the set instead of appending
			// duplicates.
			_blocks.Clear();
			// The order of this list fixes the order of blocks in Blocks, and therefore the order
			// in which they appear in the XML.
			List<DeviceBlockBaseTyp> list = MirevelDeviceModelConst.GetBaseBlocks(typDevice);
			foreach (DeviceBlockBaseTyp block in list)
			{
				// Each block is built with the model passed in, which the constructor has already
				// stored in _typ, so blocks and configuration agree on the model.
				CreateBlock(typDevice, block);
			}
		}
		//-----------------------------------------------------------------
		public bool CheckBlocksAfterDeserialize()
		{
			bool isNeedSave = false;
			// Reads _typ rather than a parameter, so Typ must already be restored by
			// deserialization. Blocks must be non-null too, because GetBlock scans it in the first
			// iteration.
			List<DeviceBlockBaseTyp> list = MirevelDeviceModelConst.GetBaseBlocks(_typ);
			foreach (DeviceBlockBaseTyp block in list)
			{

				// A missing block is created with factory values and appended at the end of the
				// list. Blocks that are already present keep their loaded values.
				if (GetBlock(block) == null)
				{
					// The new block is stamped with _typ and reset to defaults by CreateBlock
					// before it is appended. Later steps in this same iteration can therefore rely
					// on the typed accessor being non-null.
					CreateBlock(_typ, block);
				}

				//---------------
				//Добавление ключей по умочанию
				if (block == DeviceBlockBaseTyp.Partite2)
				{
					// The Partite block is read here, so it must already exist by the time
					// Partite2 is reached. If GetBaseBlocks lists Partite2 but not Partite, this
					// line throws NullReferenceException.
					BlockPartite2.CheckKeysDefaultPartiteAfterDeserialize(BlockPartite.GetPartitionStart());
				}

				//---------------
				//Добавление записей в выходы
				if (block == DeviceBlockBaseTyp.OutputsMars)
				{
					// Runs on every call, for both freshly created and loaded OutputsMars blocks.
					// The block is guaranteed present here by the creation step earlier in the
					// same iteration.
					BlockOutputsMars.UpdateTacticItems();
				}
				//---------------
				//Добавление записей в выходы
				if (block == DeviceBlockBaseTyp.Outputs)
				{
					// Same as for OutputsMars: the Outputs block is ensured to exist just above,
					// then its tactic items are updated whether it was loaded or newly created.
					BlockOutputs.UpdateTacticItems();
				}
				//---------------
				if (block == DeviceBlockBaseTyp.Strings)
				{
					// Only the first 27 entries are normalized. Temps_5_31 must hold at least 27
					// items, and null entries become empty strings. The trailing continue has no
					// effect.
					for (int i = 0; i < 27; i++)
					{
						// Indexes the list directly. If Temps_5_31 itself is null, this throws
						// NullReferenceException, and a list shorter than 27 throws
						// ArgumentOutOfRangeException or IndexOutOfRangeException.
						if (BlockStrings.Temps_5_31[i] == null)
						{ BlockStrings.Temps_5_31[i] = ""; continue; }
					}

				}

			}

			//-----------------------------
			// Костыли для устройств
			//-----------------------------
			if (_typ == MirevelDeviceTyp.Mirag_GE_iX_01)
			{
				// Assumes this model always has an Outputs block with at least one output. If
				// either is absent, this line throws.
				BlockOutputs.Outputs[0].InvertVisible = System.Windows.Visibility.Collapsed;
			}
			//------------------------------
			// У этих устройств нету логирования
			if (_typ == MirevelDeviceTyp.Mirag_TR_433L)
			{

				// Removal runs after the add loop. A Log block listed as a base block for this
				// model is therefore still created above and then dropped here on every call.
				if (GetBlock(DeviceBlockBaseTyp.Log) != null)
				{
					DeleteBlock(DeviceBlockBaseTyp.Log);
				}
			}

			// Same pattern as the Log removal above: the Softwdt block is created by the loop when
			// listed as a base block, then removed for this model after the loop.
			if (_typ == MirevelDeviceTyp.Mirag_S4)
			{

				// DeleteBlock does nothing when no block matches. This presence check only avoids
				// the second scan and does not change the result.
				if (GetBlock(DeviceBlockBaseTyp.Softwdt) != null)
				{
					// Removing from the ObservableCollection raises its change notification, so
					// bound views lose this block as well.
					DeleteBlock(DeviceBlockBaseTyp.Softwdt);
				}
			}

			return isNeedSave;
		}
		//-----------------------------------------------------------------
		private void CreateBlock(MirevelDeviceTyp typDevice, DeviceBlockBaseTyp typBlock)
		{
			DeviceBlockBase blockCreate = null;

			// Maps each block kind to its concrete class. The class chosen here must be the one
			// the matching typed accessor casts to, or that accessor throws InvalidCastException
			// on a block created by this method. The order of the cases has no effect.
			switch (typBlock)
			{
				case DeviceBlockBaseTyp.Version:
					// Every case builds a new instance with the parameterless constructor.
					// Model-specific values are applied afterwards by SetTypDevice and Factory,
					// not here.
					blockCreate = new DeviceBlockVersion();
					break;
				case DeviceBlockBaseTyp.Rs485:
					blockCreate = new DeviceBlockRs485();
					break;
				case DeviceBlockBaseTyp.Keys:
					blockCreate = new DeviceBlockKeys();
					break;
				case DeviceBlockBaseTyp.Rcd:
					blockCreate = new DeviceBlockRcd();
					break;
				case DeviceBlockBaseTyp.Shls:
					blockCreate = new DeviceBlockShls();
					break;
				case DeviceBlockBaseTyp.Data:
					blockCreate = new DeviceBlockData();
					break;
				case DeviceBlockBaseTyp.Sms:
					blockCreate = new DeviceBlockSms();
					break;
				case DeviceBlockBaseTyp.Voice:
					blockCreate = new DeviceBlockVoice();
					break;
				case DeviceBlockBaseTyp.Mi:
					blockCreate = new DeviceBlockMi();
					break;
				case DeviceBlockBaseTyp.Mi2:
					blockCreate = new DeviceBlockMi2();
					break;
				case DeviceBlockBaseTyp.Dns2:
					blockCreate = new DeviceBlockDns2();
					break;
				case DeviceBlockBaseTyp.Eth2:
					blockCreate = new DeviceBlockEth2();
					break;
				case DeviceBlockBaseTyp.Sti:
					blockCreate = new DeviceBlockSti();
					break;
				case DeviceBlockBaseTyp.Log:
					blockCreate = new DeviceBlockLog();
					break;
				case DeviceBlockBaseTyp.Schedules:
					blockCreate = new DeviceBlockSchedules();
					break;
				case DeviceBlockBaseTyp.Power:
					blockCreate = new DeviceBlockPower();
					break;
				case DeviceBlockBaseTyp.Softwdt:
					blockCreate = new DeviceBlockSoftwdt();
					break;
				case DeviceBlockBaseTyp.Outputs:
					blockCreate = new DeviceBlockOutputs();
					break;
				
				case DeviceBlockBaseTyp.Egts:
					blockCreate = new DeviceBlockEgts();
					break;

				case DeviceBlockBaseTyp.Tamper:
					blockCreate = new DeviceBlockTamper();
					break;

				case DeviceBlockBaseTyp.MiMars:
					blockCreate = new DeviceBlockMiMars();
					break;

				case DeviceBlockBaseTyp.KeysMars:
					blockCreate = new DeviceBlockKeysMars();
					break;

				case DeviceBlockBaseTyp.SibTrack:
					blockCreate = new DeviceBlockSibTrack();
					break;
				case DeviceBlockBaseTyp.SibTrack2:
					blockCreate = new DeviceBlockSibTrack2();
					break;
				case DeviceBlockBaseTyp.Dns:
					blockCreate = new DeviceBlockDns();
					break;
				case DeviceBlockBaseTyp.Users:
					blockCreate = new DeviceBlockUsers();
					break;
				case DeviceBlockBaseTyp.Partite:
					blockCreate = new DeviceBlockPartite();
					break;
				case DeviceBlockBaseTyp.Partite2:
					blockCreate = new DeviceBlockPartite2();
					break;
				case DeviceBlockBaseTyp.Partite3:
					blockCreate = new DeviceBlockPartite3();
					break;
				case DeviceBlockBaseTyp.Relays:
					blockCreate = new DeviceBlockRelays();
					break;
				case DeviceBlockBaseTyp.Relays2:
					blockCreate = new DeviceBlockRelays2();
					break;
				case DeviceBlockBaseTyp.Calibr:
					blockCreate = new DeviceBlockCalibr();
					break;
				case DeviceBlockBaseTyp.Dvn:
					blockCreate = new DeviceBlockDvn();
					break;
				case DeviceBlockBaseTyp.Dvn2:
					blockCreate = new DeviceBlockDvn2();
					break;
				case DeviceBlockBaseTyp.Dvn3:
					blockCreate = new DeviceBlockDvn3();
					break;
				case DeviceBlockBaseTyp.Dvn4:
					blockCreate = new DeviceBlockDvn4();
					break;
				case DeviceBlockBaseTyp.DvnZe:
					blockCreate = new DeviceBlockDvnZe();
					break;
				case DeviceBlockBaseTyp.Pass:
					blockCreate = new DeviceBlockPass();
					break;
				case DeviceBlockBaseTyp.Strings:
					blockCreate = new DeviceBlockStrings();
					break;
				//-----------------------------------------

				case DeviceBlockBaseTyp.TranscodKeys:
					// The class name differs from the enum member TranscodKeys. This pairing is
					// what BlockKeysTransCod relies on when it casts.
					blockCreate = new DeviceBlockKeysTransCod();
					break;

				case DeviceBlockBaseTyp.Kts:
					blockCreate = new DeviceBlockKts();
					break;
				case DeviceBlockBaseTyp.ShlsMars:
					blockCreate = new DeviceBlockShlsMars();
					break;
				case DeviceBlockBaseTyp.RelaysPanel:
					blockCreate = new DeviceBlockRelaysPanel();
					break;
				case DeviceBlockBaseTyp.TamperMars:
					blockCreate = new DeviceBlockTamperMars();
					break;
				case DeviceBlockBaseTyp.OutputsMars:
					blockCreate = new DeviceBlockOutputsMars();
					break;
				case DeviceBlockBaseTyp.RcdMars:
					blockCreate = new DeviceBlockRcdMars();
					break;
				case DeviceBlockBaseTyp.PassMars:
					blockCreate = new DeviceBlockPassMars();
					break;
				case DeviceBlockBaseTyp.Sn:
					blockCreate = new DeviceBlockSn();
					break;
				case DeviceBlockBaseTyp.Smku:
					blockCreate = new DeviceBlockSmku();
					break;
				case DeviceBlockBaseTyp.Telecom:
					blockCreate = new DeviceBlockTelecom();
					break;
				case DeviceBlockBaseTyp.Eth:
					blockCreate = new DeviceBlockEth();
					break;
				case DeviceBlockBaseTyp.Wifi:
					blockCreate = new DeviceBlockWifi();
					break;
				case DeviceBlockBaseTyp.Presence:
					blockCreate = new DeviceBlockPresence();
					break;
				case DeviceBlockBaseTyp.Tranzit:
					blockCreate = new DeviceBlockTranzit();
					break;
				case DeviceBlockBaseTyp.Keys2:
					blockCreate = new DeviceBlockKeys2();
					break;
				case DeviceBlockBaseTyp.Outputs2:
					blockCreate = new DeviceBlockOutputs2();
					break;
				case DeviceBlockBaseTyp.Outputs2Remote:
					blockCreate = new DeviceBlockOutputs2Remote();
					break;
				case DeviceBlockBaseTyp.Dallas:
					blockCreate = new DeviceBlockDallas();
					break;
				case DeviceBlockBaseTyp.Telem:
					blockCreate = new DeviceBlockTelem();
					break;
				case DeviceBlockBaseTyp.TelemEx:
					blockCreate = new DeviceBlockTelemEx();
					break;
				case DeviceBlockBaseTyp.DvnEx:
					blockCreate = new DeviceBlockDvnEx();
					break;
				case DeviceBlockBaseTyp.ShlsRemote:
					blockCreate = new DeviceBlockShlsRemote();
					break;
				case DeviceBlockBaseTyp.TelemEasy:
					blockCreate = new DeviceBlockTelemEasy();
					break;


				// Adding a member to DeviceBlockBaseTyp without a case here makes both
				// construction and post-load repair throw for any model that lists it.
				default: throw new Exception("Не определен класс блока");


			}

			// Only a block that a case actually created is stamped, reset and added to the list.
			if (blockCreate != null)
			{
				// The device type is set before Factory(), so the defaults can depend on the
				// model.
				blockCreate.SetTypDevice(typDevice);
				blockCreate.Factory();
				// Blocks are appended in creation order, and GetBlock returns the first match. A
				// duplicate Typ would leave the later block unreachable.
				_blocks.Add(blockCreate);
			}


		}
		//-----------------------------------------------------------------
		private void DeleteBlock(DeviceBlockBaseTyp typBlock)
		{
			// Holds the block to remove so the removal can happen after the scan ends.
			DeviceBlockBase block = null;
			// Only the first block of the given Typ is removed.
			foreach (var b in _blocks)
			{

				if (b.Typ == typBlock)
				{
					block = b;
					// Leaving the loop before removing matters: removing from the collection while
					// foreach is still enumerating it would throw InvalidOperationException on the
					// next step.
					break;
				}



			}
			if (block != null)
			{
				// Remove takes the instance found above, so only that one block goes and any later
				// block of the same Typ stays.
				_blocks.Remove(block);
			}



		}


		//-----------------------------------------------------------------
		//Получить блок устройства
		private DeviceBlockBase GetBlock(DeviceBlockBaseTyp typ)
		{
			// A linear scan in list order. With _blocks null, as after the parameterless
			// constructor alone, foreach throws NullReferenceException.
			foreach (DeviceBlockBase block in _blocks)
			{
				// Matching is on Typ only, not on the runtime class. The typed accessors depend on
				// the pairing fixed in CreateBlock to cast safely.
				if (block.Typ == typ)
				{
					return block;
				}
			}
			// Null means no block of this kind. The typed getters pass it through, and
			// CheckBlocksAfterDeserialize uses it to decide whether to create the block.
			return null;
		}
		//-----------------------------------------------------------------
		private bool SetBlock(DeviceBlockBase blockBase)
		{
			// Replacement keeps the block's position in the list and fires a Replace change on the
			// ObservableCollection rather than Remove and Add. Passing null throws when the first
			// element is compared.
			for (int idx = 0; idx < _blocks.Count; idx++)
			{
				// Compares only the Typ reported by the incoming block. An object of another class
				// that reports the same Typ is stored, and the typed getter for that Typ then
				// fails its cast.
				if (_blocks[idx].Typ == blockBase.Typ)
				{
					_blocks[idx] = blockBase;
					// Stops at the first match, consistent with GetBlock. Any later duplicate of
					// the same Typ is left unchanged.
					return true;
				}
			}

			return false;
		}
		//-----------------------------------------------------------------
		public void Factory()
		{
			// Resets only the blocks currently in the list. It adds no missing base blocks and
			// removes none, so the set of blocks is unchanged.
			foreach (DeviceBlockBase block in _blocks)
			{
				// SetTypDevice is not called again here, so a Typ changed after creation is not
				// passed to the blocks before they reset.
				block.Factory();
			}
		}




	}
}
