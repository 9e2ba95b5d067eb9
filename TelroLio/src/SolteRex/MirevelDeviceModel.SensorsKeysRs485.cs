/*
 * Keeps a device model's configuration tables consistent. It places loop indices into
 * per-partition ranges, reads, checks and stores key codes, builds status text, syncs the RS-485
 * device table with the Devices list in both directions, and assigns relay indexes. Loop
 * allocation runs in order: SetShlsStartIndex gets a busy array from GetShlsUsed, finds a free run
 * with GetIndexOfFirstShlInFreeRange, then maps ZE loops with
 * SetNewFlexibleIndexWithRepetitionDel. KeyTextSet checks the text before
 * KeySaveBufferAvoidDuplicates writes it. Every table write sets the block's IsDirty flag only
 * when a stored value actually changes.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace SolteRex
{
	public partial class MirevelDeviceModel : ModuleNotifyBase, IComparable
	{
		#region ==============SHLS

		/// <summary>
		/// Marks in shlsUsed each flexible index taken by the model's loops in the given partition,
		/// and returns false if any index was already marked, though it keeps marking after that.
		/// Loops come from three places: the model's own block of count loops from BlockShls.Index;
		/// for StiC, the ZE loops from ze.IndexInt; for Stim or StimM, the radio sensors placed
		/// after the wired loops. Indices at or past GetShlMaxCount are neither marked nor counted
		/// as clashes, so the caller's array must be at least that long.
		/// </summary>
		Boolean GetShlsUsedByModelAndRazdel(MirevelDeviceModel model, ref Boolean[] shlsUsed, int razdel)
		{
			Boolean rc = true;

			// 1) STI-C and MOD ---------------------------
			int count = MirevelDeviceModelConst.GetShlsCount(model.Typ);
			if (model.Config.BlockShls != null)
			{
				int max = model.GetShlMaxCount();
				for (int i = 0; i < count; i++)
				{
					// Example: Index 8 and count 4 give original loops 8..11, and each is
					// translated through BlockShlsRemote to the slot it takes in shlsUsed.
					int of = model.Config.BlockShls.Index + i;
					if (IsShlPartitionEqual(model, of, razdel))
					{
						int ni = model.Config.BlockShlsRemote.GetFlexibleIndex(of);
						if (ni < max)
						{
							if (!shlsUsed[ni]) shlsUsed[ni] = true;
							else rc = false;
						}
					}
				}
			}

			if (model.Typ == MirevelDeviceTyp.StiC)
			{
				// 2) STI-C and ZE in STI-C ------------------
				ZeDevice ze = model.GetZeDeviceFromSti();
				if (ze != null)
				{
					for (int i = 0; i < count; i++)
					{
						int of = ze.IndexInt + i;
						// ZE loops are looked up in the host model's partition and flexible tables
						// when DeviceSti is set, and in the model's own tables otherwise.
						var modelSti = (model.DeviceSti == null) ? model : model.DeviceSti;
						if (IsShlPartitionEqual(modelSti, of, razdel))
						{
							int ni = modelSti.Config.BlockShlsRemote.GetFlexibleIndex(of);
							int max = modelSti.GetShlMaxCount();
							if (ni < max)
							{
								if (shlsUsed[ni] == false) shlsUsed[ni] = true;
								else rc = false;
							}
						}
					}
				}
			}
			else if (model.Typ == MirevelDeviceTyp.Stim || model.Typ == MirevelDeviceTyp.StimM)
			{
				// 3) STIM-1 and STI-R -----------------------
				var arr = model.GetRadioSensorsListAbsolute(false);
				int max = model.GetShlMaxCount();
				foreach (var ind in arr)
				{
					// Radio sensors sit right after the wired loops: Index 8, count 4 and sensor 2
					// give loop 14.
					int of = model.Config.BlockShls.Index + count + ind;
					if (IsShlPartitionEqual(model, of, razdel))
					{
						int ni = model.Config.BlockShlsRemote.GetFlexibleIndex(of);
						if (ni < max)
						{
							if (!shlsUsed[ni]) shlsUsed[ni] = true;
							else rc = false;
						}
					}
				}
			}

			return rc;
		}

		/// <summary>
		/// Reads the stored partition of loop iShl from one of three tables: 0..63 from
		/// BlockPartite.Shls, 64..254 from BlockPartite3.Shls, and 255 on from ShlsEx. Example:
		/// iShl 300 reads ShlsEx[45]. The stored number is reduced by PartiteGetSelfNumber before
		/// it is compared, so stored 5 with self number 3 matches razdel 2.
		/// </summary>
		Boolean IsShlPartitionEqual(MirevelDeviceModel model, int iShl, int razdel)
		{
			int r;
			if (iShl < 64) r = model.Config.BlockPartite.Shls[iShl].Razdel;
			else if (iShl - 64 < 191) r = model.Config.BlockPartite3.Shls[iShl - 64].Razdel;
			else r = model.Config.BlockPartite3.ShlsEx[iShl - 64 - 191].Razdel;
			r -= model.PartiteGetSelfNumber();
			if (r != razdel) return false;
			else return true;
		}

		/// <summary>
		/// Gives loop j the flexible index newIndex. Every other loop in the same partition that
		/// already held newIndex is first overwritten with 0xFFFF, so inside one partition no two
		/// loops share that index. Loops in other partitions that hold newIndex keep it. Partitions
		/// are read from DeviceSti when set, but the flexible table written is always this model's.
		/// </summary>
		public void SetNewFlexibleIndexWithRepetitionDel(int j, UInt16 newIndex, int razdel)
		{
			var model = (DeviceSti == null) ? this : DeviceSti;
			int max = model.GetShlMaxCount();
			for (int i = 0; i < max; i++)
			{
				if (i != j)
				{
					UInt16 flexibleIndexPrev = Config.BlockShlsRemote.GetFlexibleIndex(i);
					if (flexibleIndexPrev == newIndex)
					{
						if (IsShlPartitionEqual(model, i, razdel))
						{
							Config.BlockShlsRemote.SetNewFlexibleIndex(i, 0xFFFF);
						}
					}
				}
			}
			Config.BlockShlsRemote.SetNewFlexibleIndex(j, newIndex);
		}

		/// <summary>
		/// Sets the deleted sensor's stored partition to 1 in whichever table holds it, using the
		/// same three ranges as IsShlPartitionEqual, and marks that block dirty only if the value
		/// changed. It then calls SetPartite2 and writes 0xFFFF as the sensor's flexible index. A
		/// missing table is skipped rather than created.
		/// </summary>
		public void ResetPartitionAndFlexIndexForDeletedSensor(int sen)
		{
			Byte razdel = 1;
			if (sen < 64)
			{
				if (Config.BlockPartite != null && Config.BlockPartite.Shls[sen].Razdel != razdel)
				{
					Config.BlockPartite.Shls[sen].Razdel = razdel;
					Config.BlockPartite.IsDirty = true;
				}
			}
			else if (Config.BlockPartite3 != null)
			{
				if (sen - 64 < 191)
				{
					if (Config.BlockPartite3.Shls[sen - 64].Razdel != razdel)
					{
						Config.BlockPartite3.Shls[sen - 64].Razdel = razdel;
						Config.BlockPartite3.IsDirty = true;
					}
				}
				else
				{
					if (Config.BlockPartite3.ShlsEx[sen - 64 - 191].Razdel != razdel)
					{
						Config.BlockPartite3.ShlsEx[sen - 64 - 191].Razdel = razdel;
						Config.BlockPartite3.IsDirty = true;
					}
				}
			}
			// Called after the partition tables are touched, whether or not any value actually
			// changed.
			SetPartite2();

			if (Config.BlockShlsRemote != null)
				Config.BlockShlsRemote.SetNewFlexibleIndex(sen, 0xFFFF);
		}

		/// <summary>
		/// Picks the first start index where the new panel's loops all fit free in its partition
		/// and writes it into both loop blocks. The loop count comes from GetShlsCount, or from the
		/// radio sensor maximum for Modul and StiR. For a StiC with a ZE device, fixed numbering
		/// just copies the start to ze.IndexInt. Flexible numbering searches a second free run,
		/// with limit 223, or 287 when this model is StimM and Is2Supported, and maps each inner
		/// loop onto the outer range.
		/// </summary>
		void SetShlsStartIndex(MirevelDeviceModel modelRcd)
		{
			int razdel = modelRcd.Razdel;
			Boolean[] shleifNumBusyArr = GetShlsUsed(razdel, false);
			int nShlForPanel = MirevelDeviceModelConst.GetShlsCount(modelRcd.Typ);
			if (modelRcd.Typ == MirevelDeviceTyp.Modul || modelRcd.Typ == MirevelDeviceTyp.StiR)
				nShlForPanel = modelRcd.Config.BlockDvn.GetRadioSensorsMaxCount();
			int found = GetIndexOfFirstShlInFreeRange(shleifNumBusyArr, nShlForPanel);
			int max = GetShlMaxCount();
			// The search returns GetShlMaxCount when nothing fits. With max 64 and 8 loops, any
			// result of 56 or more takes this branch, shows an error and clamps the start to 56,
			// even if those loops are busy.
			if (found >= max - nShlForPanel)
			{
				Program.TraceMod(DebugLevel.Warn, "Model", "Ошибка - не найдено свободных индексов для шлейфов нового ППК!");
				WindowMessageBox.ShowError(Application.Current.FindResource("indexShlNotFound").ToString());
				found = max - nShlForPanel;
			}
			if (modelRcd.Config.BlockShls != null)
				modelRcd.Config.BlockShls.Index = (Byte)found;
			if (modelRcd.Config.BlockShlsMars != null)
				modelRcd.Config.BlockShlsMars.Index = (Byte)found;

			if (modelRcd.Typ == MirevelDeviceTyp.StiC)
			{
				ZeDevice ze = modelRcd.GetZeDeviceFromSti();
				if (ze != null)
				{
					if (!IsSensorNumbersFlexible())
					{
						ze.IndexInt = found;
					}
					else
					{
						shleifNumBusyArr = GetShlsUsed(razdel, true);
						int foundInner = GetIndexOfFirstShlInFreeRange(shleifNumBusyArr, nShlForPanel);
						int maxInner = 223;
						if (Config.BlockShlsRemote != null)
						{
							// The higher inner limit depends on this model's type, not on the type
							// of the panel being added.
							if (Typ == MirevelDeviceTyp.StimM)
								if (Config.BlockShlsRemote.Is2Supported) maxInner = 287;
						}
						if (foundInner >= maxInner - nShlForPanel)
						{
							Program.TraceMod(DebugLevel.Warn, "Model", "Ошибка - не найдено свободных (внутренних) индексов для шлейфов нового устройства ZE!");
							WindowMessageBox.ShowError(Application.Current.FindResource("indexShlNotZe").ToString());
							foundInner = maxInner - nShlForPanel;
						}
						ze.IndexInt = foundInner;
						for (int i = 0; i < nShlForPanel; i++)
							modelRcd.DeviceSti.SetNewFlexibleIndexWithRepetitionDel(foundInner + i, (UInt16)(found + i), razdel);
					}
				}
			}
		}

		/// <summary>
		/// Scans linearly for the first i where shleifNumBusyArr[i..i+n-1] are all false, and
		/// returns GetShlMaxCount when no run fits. A run cut off by the array's end leaves j below
		/// n and is rejected. Example: busy T,F,F,T,F,F,F with n 3 fails at 1 and 2, skips 3 and
		/// returns 4. With n 0 the first free index is returned.
		/// </summary>
		int GetIndexOfFirstShlInFreeRange(Boolean[] shleifNumBusyArr, int nShlForPanel)
		{
			int i = 0, j, dlina = GetShlMaxCount(), shl_count = nShlForPanel;

			for (; i < dlina; i++)
			{
				if (!shleifNumBusyArr[i])
				{
					for (j = 0; j < shl_count; j++)
					{
						if (i + j >= dlina) break;
						if (shleifNumBusyArr[i + j]) break;
					}
					if (j >= shl_count) break;
				}
			}
			return i;
		}

		/// <summary>
		/// Takes and returns 1-based loop numbers, shifting to 0-based for the table lookup.
		/// Example: iOrig 5 looks up slot 4, and if that holds 9 the result is 10. Without flexible
		/// numbering the input comes back unchanged.
		/// </summary>
		public int ShlOriginalToFlexible(int iOrig)
		{
			int iFlex = iOrig;
			// Handle case for numbers of device - not default,
			if (IsSensorNumbersFlexible())
			{
				var model = (DeviceSti == null) ? this : DeviceSti;
				iFlex = model.Config.BlockShlsRemote.GetFlexibleIndex(iOrig - 1) + 1;
			}
			return iFlex;
		}

		#endregion

		/// <summary>
		/// Slots 0..31 come from the first key table, and slots 32..99 from Keys2[idx-32], but only
		/// with BlockRcd present and Keys2 supported by firmware. BlockRcd wins over BlockRcdMars,
		/// which wins over BlockKeysMars. KeyToStr gets third argument 1 for a password ident or a
		/// touch-keyboard code and 0 otherwise; the Mars branch makes no touch-keyboard check. Slot
		/// 100 and above, or no key blocks, give an empty string.
		/// </summary>
		public string KeyTextGet(int idx)
		{
			string key = "";
			MirevelDeviceConfig cfg = Config;
			if (idx < 32)
			{
				if (cfg.BlockRcd != null)
				{
					if (cfg.BlockRcd.Ident == IdentTyp.Password)
					{
						key = DallasRomId.KeyToStr(cfg.BlockKeys.Keys[idx].Buffer, 0, 1);
					}
					else if (DallasRomId.IsKeyTouchKeyboardCode(cfg.BlockKeys.Keys[idx].Buffer, this.Typ))
					{
						key = DallasRomId.KeyToStr(cfg.BlockKeys.Keys[idx].Buffer, 0, 1);
					}
					else
					{
						key = DallasRomId.KeyToStr(cfg.BlockKeys.Keys[idx].Buffer, 0, 0);
					}
				}
				else if (cfg.BlockRcdMars != null)
				{
					if (cfg.BlockRcdMars.Ident == IdentTyp.Password)
						key = DallasRomId.KeyToStr(cfg.BlockKeysMars.Keys[idx].Buffer, 0, 1);
					else
						key = DallasRomId.KeyToStr(cfg.BlockKeysMars.Keys[idx].Buffer, 0, 0);
				}
				else if (cfg.BlockKeysMars != null)
				{
					key = DallasRomId.KeyToStr(cfg.BlockKeysMars.Keys[idx].Buffer, 0, 0);
				}
			}
			else if (idx < 100 && cfg.BlockRcd != null)
			{
				if (Config.BlockKeys2 != null && Config.BlockKeys2.IsSupportedByFirmware)
				{
					if (cfg.BlockRcd.Ident == IdentTyp.Password)
					{
						key = DallasRomId.KeyToStr(cfg.BlockKeys2.Keys2[idx - 32].Buffer, 0, 1);
					}
					else if (DallasRomId.IsKeyTouchKeyboardCode(cfg.BlockKeys2.Keys2[idx - 32].Buffer, this.Typ))
					{
						key = DallasRomId.KeyToStr(cfg.BlockKeys2.Keys2[idx - 32].Buffer, 0, 1);
					}
					else
					{
						key = DallasRomId.KeyToStr(cfg.BlockKeys2.Keys2[idx - 32].Buffer, 0, 0);
					}
				}
			}
			if (key == "0000000000000000") key = ""; // При чтении ключей инициализированных 0, данном возвращается пустая строка
			return key;
		}

		/// <summary>
		/// Checks the text and then stores it through KeySaveBufferAvoidDuplicates. Every failed
		/// check shows an error and returns without changing the configuration. The branch is
		/// chosen by which block exists, in the same priority as KeyTextGet.
		/// </summary>
		public void KeyTextSet(int idx, string valChecked)
		{
			var cfg = Config;
			if (cfg.BlockRcd != null)
			{
				if (this.Typ == MirevelDeviceTyp.RemoteControlLight || 
					this.Typ == MirevelDeviceTyp.RemoteControlLightPlus || 
					this.Typ == MirevelDeviceTyp.RemoteControlLight2 || 
					this.Typ == MirevelDeviceTyp.RemoteControlLightPlus2 || 
					this.Typ == MirevelDeviceTyp.RemoteControlZone || 
					this.Typ == MirevelDeviceTyp.RemoteControlPro || 
					this.Typ == MirevelDeviceTyp.RemoteControlZoneX5 || 
					this.Typ == MirevelDeviceTyp.RemoteControlZone3 || 
					this.Typ == MirevelDeviceTyp.RemoteControlZone4 || 
					this.Typ == MirevelDeviceTyp.RemoteControlVr || 
					this.Typ == MirevelDeviceTyp.RemoteControlZoneX38 || 
					this.Typ == MirevelDeviceTyp.RemoteControlProX38 || 
					this.Typ == MirevelDeviceTyp.RemoteControlZoneX3 || 
					this.Typ == MirevelDeviceTyp.RemoteControlProX3 ||
					this.Typ == MirevelDeviceTyp.RemoteControlZone3X3 || 
					this.Typ == MirevelDeviceTyp.RemoteControlZone4X3 ||
					this.Typ == MirevelDeviceTyp.RemoteControlZone8X4 ||
					this.Typ == MirevelDeviceTyp.RemoteControlLight4X3 ||
					this.Typ == MirevelDeviceTyp.RemoteControlLight8X4 ||
					this.Typ == MirevelDeviceTyp.RemoteControlLight8X10 ||
					this.Typ == MirevelDeviceTyp.RemoteControl ||
					this.Typ == MirevelDeviceTyp.RemoteControlZone8X10 ||
					this.Typ == MirevelDeviceTyp.Stim ||
					this.Typ == MirevelDeviceTyp.StimM ||
					this.Typ == MirevelDeviceTyp.ControlBoard ||
					this.Typ == MirevelDeviceTyp.MirevelC5 ||
					this.Typ == MirevelDeviceTyp.MirevelSmartKeyVirt ||
					this.Typ == MirevelDeviceTyp.MirevelSoftKb ||
					this.Typ == MirevelDeviceTyp.ControlBoardVirt ||
					this.Typ == MirevelDeviceTyp.MirevelKeypad ||
					this.Typ == MirevelDeviceTyp.MirevelKeypad2
					)
				{
					// For the listed types, a non-empty code equal to the service code is
					// rejected; an empty string skips this check.
					if (cfg.BlockRcd.ServiceCode == valChecked && valChecked != "")
					{
						WindowMessageBox.ShowError(Application.Current.FindResource("codeNotCorrectSameAsService").ToString()); return;
					}
				}
				if (cfg.BlockRcd.Ident == IdentTyp.Password)
				{
					// Codes of 1 to 3 characters are refused here; an empty code goes on to
					// CheckPassword.
					if (valChecked.Length > 0 && valChecked.Length < 4)
					{
						WindowMessageBox.ShowError(Application.Current.FindResource("codeNotCorrect4Min").ToString()); return;
					}
					// valChecked is passed by ref, so the text stored below is whatever it holds
					// after this call.
					if (DallasRomId.CheckPassword(ref valChecked) == false)
					{
						if (valChecked[0] == '0') WindowMessageBox.ShowError(Application.Current.FindResource("codeNotCorrectZero").ToString());
						else WindowMessageBox.ShowError(Application.Current.FindResource("codeNotCorrect").ToString());
						return;
					}
				}
				else
				{
					if (DallasRomId.CheckKey(ref valChecked, this.Typ) == false)
					{
						if (this.Typ == MirevelDeviceTyp.MirevelSoftKb || this.Typ == MirevelDeviceTyp.MirevelC5)
							WindowMessageBox.ShowError(Application.Current.FindResource("codeNotCorrect4Digits").ToString());
						else
							WindowMessageBox.ShowError(Application.Current.FindResource("keyNotCorrect").ToString());
						return;
					}
				}
				// Same choice of format flag as KeyTextGet makes when reading: 1 for a password or
				// a touch-keyboard string, 0 otherwise.
				if (cfg.BlockRcd.Ident == IdentTyp.Password)
				{
					KeySaveBufferAvoidDuplicates(idx, DallasRomId.TextToKey(valChecked, 1));
				}
				else if (DallasRomId.IsKeyTouchKeyboardString(valChecked, this.Typ))
				{
					KeySaveBufferAvoidDuplicates(idx, DallasRomId.TextToKey(valChecked, 1));
				}
				else
				{
					KeySaveBufferAvoidDuplicates(idx, DallasRomId.TextToKey(valChecked, 0));
				}
			}
			else if (cfg.BlockRcdMars != null)
			{
				// Unlike the BlockRcd branch, this service-code check has no device-type list and
				// applies only when IsServiceCodeSupported is set.
				if (cfg.BlockRcdMars.IsServiceCodeSupported && cfg.BlockRcdMars.ServiceCode == valChecked && valChecked != "")
				{
					WindowMessageBox.ShowError(Application.Current.FindResource("codeNotCorrectSameAsService").ToString()); return;
				}
				if (cfg.BlockRcdMars.Ident == IdentTyp.Password)
				{
					if (valChecked.Length > 0 && valChecked.Length < 4)
					{
						WindowMessageBox.ShowError(Application.Current.FindResource("codeNotCorrect4Min").ToString()); return;
					}
					if (DallasRomId.CheckPassword(ref valChecked) == false)
					{
						if (valChecked[0] == '0') WindowMessageBox.ShowError(Application.Current.FindResource("codeNotCorrectZero").ToString());
						else WindowMessageBox.ShowError(Application.Current.FindResource("codeNotCorrect").ToString());
						return;
					}
				}
				else
				{
					if (DallasRomId.CheckKey(ref valChecked, this.Typ) == false)
					{
						WindowMessageBox.ShowError(Application.Current.FindResource("keyNotCorrect").ToString()); return;
					}
				}
				KeySaveBufferAvoidDuplicates(idx,
					cfg.BlockRcdMars.Ident == IdentTyp.Password ?
					DallasRomId.TextToKey(valChecked, 1) : DallasRomId.TextToKey(valChecked, 0));
			}
			else if (cfg.BlockKeysMars != null)
			{
				if (DallasRomId.CheckKey(ref valChecked, this.Typ) == false)
				{
					WindowMessageBox.ShowError(Application.Current.FindResource("keyNotCorrect").ToString()); return;
				}
				KeySaveBufferAvoidDuplicates(idx, DallasRomId.TextToKey(valChecked, 0));
			}
		}

		/// <summary>
		/// Writes keyBytes into slot idx unless another slot already holds identical bytes, in
		/// which case it shows the clashing 1-based slot number. When BlockKeysMars exists, only
		/// that table is checked and written, and the method returns. Otherwise the first
		/// GetKeysCount slots are checked, then the 68 Keys2 slots as global 32+j. Example: a clash
		/// at Keys2[3] is reported as 36. A buffer is replaced and IsDirty set only when it
		/// differs.
		/// </summary>
		public void KeySaveBufferAvoidDuplicates(int idx, Byte[] keyBytes)
		{
			byte[] rzNull = new byte[8];
			var cfgMar = Config.BlockKeysMars;
			if (cfgMar != null)
			{
				int nKeys = MirevelDeviceModelConst.GetKeysCount(this.Typ);
				int same = -1;
				for (int j = 0; j < nKeys; j++)
				{
					if (j != idx)
					{
						if (!Mem.Compare(cfgMar.Keys[j].Buffer, rzNull)) // не проверяем на нулевые
						{
							if (Mem.Compare(cfgMar.Keys[j].Buffer, keyBytes))
							{
								same = j;
								break;
							}
						}
					}
				}
				if (same == -1)
				{
					if (!Mem.Compare(cfgMar.Keys[idx].Buffer, keyBytes))
					{
						cfgMar.Keys[idx].Buffer = keyBytes;
						cfgMar.IsDirty = true;
					}
				}
				else WindowMessageBox.ShowError(Application.Current.FindResource("keySameImpossible").ToString() +
					" " + (same + 1).ToString() + " " + Application.Current.FindResource("keySameImpossible2").ToString());
				return;
			}
			var cfg = Config.BlockKeys;
			if (cfg != null)
			{
				int nKeys = MirevelDeviceModelConst.GetKeysCount(this.Typ);
				for (int j = 0; j < nKeys; j++)
				{
					if (j != idx)
					{
						if (!Mem.Compare(cfg.Keys[j].Buffer, rzNull)) // не проверяем на нулевые
						{
							if (Mem.Compare(cfg.Keys[j].Buffer, keyBytes))
							{
								WindowMessageBox.ShowError(Application.Current.FindResource("keySameImpossible").ToString() +
									" " + (j + 1).ToString() + " " + Application.Current.FindResource("keySameImpossible2").ToString());
								return;
							}
						}
					}
				}
				var cfg2 = Config.BlockKeys2;
				if (cfg2 != null && cfg2.IsSupportedByFirmware)
				{
					for (int j = 0; j < 68; j++)
					{
						if (32 + j != idx)
						{
							if (!Mem.Compare(cfg2.Keys2[j].Buffer, rzNull)) // не проверяем на нулевые
							{
								if (Mem.Compare(cfg2.Keys2[j].Buffer, keyBytes))
								{
									WindowMessageBox.ShowError(Application.Current.FindResource("keySameImpossible").ToString() +
										" " + (32 + j + 1).ToString() + " " + Application.Current.FindResource("keySameImpossible2").ToString());
									return;
								}
							}
						}
					}
				}
				// Slots 32..99 are written only with Keys2 supported; any other idx is left
				// unwritten without an error.
				if (idx < 32)
				{
					if (!Mem.Compare(cfg.Keys[idx].Buffer, keyBytes))
					{
						cfg.Keys[idx].Buffer = keyBytes;
						cfg.IsDirty = true;
					}
				}
				else if (idx < 100 && cfg2 != null && cfg2.IsSupportedByFirmware)
				{
					if (!Mem.Compare(cfg2.Keys2[idx - 32].Buffer, keyBytes))
					{
						cfg2.Keys2[idx - 32].Buffer = keyBytes;
						cfg2.IsDirty = true;
					}
				}
			}
		}

		/// <summary>
		/// 100 matches the idx &lt; 100 limit that KeyTextGet and KeySaveBufferAvoidDuplicates use
		/// for Keys2.
		/// </summary>
		public int KeyGetCountEx()
		{
			int nKeys = MirevelDeviceModelConst.GetKeysCount(this.Typ);
			if (Config.BlockKeys2 != null && Config.BlockKeys2.IsSupportedByFirmware) nKeys = 100;
			return nKeys;
		}

		/// <summary>
		/// Returns an empty string when the block is missing or Hi, Lo, Lit and Base are all zero.
		/// Otherwise it returns the compact version wrapped as " v…".
		/// </summary>
		public string VersionTextGet()
		{
			string sVer = "";
			var blk = Config.BlockVersion;
			if (blk != null)
			{
				if (blk.Hi != 0 || blk.Lo != 0 || blk.Lit != 0 || blk.Base != 0)
				{
					MirevelDeviceVersion ver = new MirevelDeviceVersion(blk.TypDevice, blk.Hi, blk.Lo, blk.Lit, blk.Base, blk.HwRev, blk.SwRev, blk.ProcRev);
					sVer = " v" + ver.ToStringCompact(true) + " "; // Не удалять пробелы, влияет на отрисовку списка устройств
				}
			}
			return sVer;
		}

		/// <summary>
		/// Groups enabled tasks by state and joins their 1-based indices with commas. Precedence is
		/// TaskError 1 as OK, a negative TaskError as error, a nonzero TaskActiveState as running,
		/// and anything else as queued. Groups are printed as OK, error, queued, running. Example:
		/// tasks 0 and 2 OK and task 1 failed give " tsk: 1,3-OK 2-err ", using the resource texts.
		/// With no enabled task the result is empty.
		/// </summary>
		public string TasksTextGet()
		{
			Boolean isTasksPresent = false;
			string sOk = "";
			string sErr = "";
			string sInQue = "";
			string sRun = "";
			string sTask = "";
			foreach (var t in TaskCollOrdered)
			{
				if (t.TaskIsEnabled)
				{
					isTasksPresent = true;
					if (t.TaskError == 1)
					{
						if (sOk != "") sOk += ",";
						sOk += (t.TaskIndex + 1).ToString();
					}
					else if (t.TaskError < 0)
					{
						if (sErr != "") sErr += ",";
						sErr += (t.TaskIndex + 1).ToString();
					}
					else if (t.TaskActiveState != 0)
					{
						if (sRun != "") sRun += ",";
						sRun += (t.TaskIndex + 1).ToString();
					}
					else
					{
						if (sInQue != "") sInQue += ",";
						sInQue += (t.TaskIndex + 1).ToString();
					}
				}
			}
			if (isTasksPresent)
			{
				sTask += " " + Application.Current.FindResource("tsk").ToString() + ": ";
				if (sOk != "")
				{
					sTask += sOk;
					sTask += "-OK ";
				}
				if (sErr != "")
				{
					sTask += sErr;
					sTask += "-" + Application.Current.FindResource("err").ToString() + " ";
				}
				if (sInQue != "")
				{
					sTask += sInQue;
					sTask += "-" + Application.Current.FindResource("inQue").ToString() + " ";
				}
				if (sRun != "")
				{
					sTask += sRun;
					sTask += "-" + Application.Current.FindResource("run").ToString() + " ";
				}
			}
			return sTask;
		}

		#region=========RAZDELS

		/// <summary>
		/// Writes the same device list into the RS-485 table of this model and of each model in
		/// Devices, so every member holds the same copy.
		/// </summary>
		public void SetRs485()
		{
			SetRs485(this);
			foreach (var m in Devices) SetRs485(m);
		}

		/// <summary>
		/// Row 0 always describes this model, not the model passed in, and the following rows
		/// follow Devices order. Only 32 rows are filled, so extra devices are dropped, and
		/// leftover rows are zeroed. Stored partitions add this model's self number: Razdel 2 with
		/// self number 4 stores 6. The table's Devices array must have at least 32 entries.
		/// </summary>
		private void SetRs485(MirevelDeviceModel model)
		{
			if (model == null || model.Config.BlockRs485 == null) return;
			int j = 0;
			var devs = model.Config.BlockRs485.Devices;

			int selfNumber = PartiteGetSelfNumber();
			// own
			Byte addr = (Byte)Addr;
			Byte razd = (Byte)(Razdel + selfNumber);
			Byte stan = (Byte)(IsMaster ? 1 : 0);
			MirevelDeviceTyp typ = Typ;
			if (devs[j].Adr != addr)
			{
				devs[j].Adr = addr;
				model.Config.BlockRs485.IsDirty = true;
			}
			if (devs[j].Razdel != razd)
			{
				devs[j].Razdel = razd;
				model.Config.BlockRs485.IsDirty = true;
			}
			if (devs[j].Master != stan)
			{
				devs[j].Master = stan;
				model.Config.BlockRs485.IsDirty = true;
			}
			if (devs[j].Code != typ)
			{
				devs[j].Code = typ;
				model.Config.BlockRs485.IsDirty = true;
			}
			j++;
			// devices
			foreach (var m in Devices)
			{
				if (j < 32)
				{
					addr = (Byte)m.Addr;
					razd = (Byte)(m.Razdel + selfNumber);
					stan = (Byte)(m.IsMaster ? 1 : 0);
					typ = m.Typ;
					if (devs[j].Adr != addr)
					{
						devs[j].Adr = addr;
						model.Config.BlockRs485.IsDirty = true;
					}
					if (devs[j].Razdel != razd)
					{
						devs[j].Razdel = razd;
						model.Config.BlockRs485.IsDirty = true;
					}
					if (devs[j].Master != stan)
					{
						devs[j].Master = stan;
						model.Config.BlockRs485.IsDirty = true;
					}
					if (devs[j].Code != typ)
					{
						devs[j].Code = typ;
						model.Config.BlockRs485.IsDirty = true;
					}
					j++;
				}
			}
			// clear others
			for (; j < 32; j++)
			{
				addr = 0;
				razd = 0;
				stan = 0;
				typ = 0;
				if (devs[j].Adr != addr)
				{
					devs[j].Adr = addr;
					model.Config.BlockRs485.IsDirty = true;
				}
				if (devs[j].Razdel != razd)
				{
					devs[j].Razdel = razd;
					model.Config.BlockRs485.IsDirty = true;
				}
				if (devs[j].Master != stan)
				{
					devs[j].Master = stan;
					model.Config.BlockRs485.IsDirty = true;
				}
				if (devs[j].Code != typ)
				{
					devs[j].Code = typ;
					model.Config.BlockRs485.IsDirty = true;
				}
			}
		}

		/// <summary>
		/// Reconciles Devices against this model's RS-485 table, the reverse of SetRs485, reading
		/// rows only up to the first all-zero row. Only row 0 can set the self number, when its
		/// address is 0. Partition 255 is never shifted by the self number; other values are: self
		/// 3 and stored 5 give partition 2.
		/// </summary>
		public void SetDevices()
		{
			if (Config.BlockRs485 == null) return;
			var devs = Config.BlockRs485.Devices;
			int i = 0, j;
			for (; i < 32; i++)
			{
				int addr = devs[i].Adr;
				int razd = devs[i].Razdel;
				int state = devs[i].Master;
				MirevelDeviceTyp ty = devs[i].Code;
				if (addr == 0 && razd == 0 && state == 0 && ty == 0) break;
				if (i == 0 && addr == 0) { PartiteSetSelfNumber(ty, razd); break; }
			}
			List<MirevelDeviceModel> lost = new List<MirevelDeviceModel>();
			// A device counts as lost when no row matches its address, relative partition, master
			// flag and type together.
			foreach (var m in Devices)
			{
				Boolean b = false;
				for (i = 0; i < 32; i++)
				{
					int addr = devs[i].Adr;
					int razd = devs[i].Razdel;
					int state = devs[i].Master;
					MirevelDeviceTyp ty = devs[i].Code;
					if (addr == 0 && razd == 0 && state == 0 && ty == 0) break;
					if (razd != 255) razd -= PartiteGetSelfNumber();
					if (addr != 0 || razd != 0)
					{
						if (m.Addr == addr && m.Razdel == razd && m.IsMaster == (state != 0) && m.Typ == ty)
						{
							b = true;
							break;
						}
					}
				}
				if (!b) lost.Add(m);
			}
			// A lost master removes its whole partition through DeleteRazdel, and other lost
			// models in that partition leave the list without their own DeleteRcd call. Lost
			// non-masters are removed one by one.
			while (lost.Count > 0)
			{
				int razdLost = -1;
				if (lost[0].IsMaster)
				{
					razdLost = lost[0].Razdel;
					DeleteRazdel(razdLost);
				}
				else
				{
					DeleteRcd(lost[0]);
				}
				lost.RemoveAt(0);
				if (razdLost != -1)
				{
					for (j = 0; j < lost.Count; j++)
					{
						if (lost[j].Razdel == razdLost) { lost.RemoveAt(j); j--; }
					}
				}
			}
			// Adds what rows describe but models lack. Relative partition 0 means this model. An
			// unknown partition is created by AddRazdel with the row's master flag. In a known
			// partition, a device is added only if no model in Devices has that address.
			for (i = 0; i < 32; i++)
			{
				int addr = devs[i].Adr;
				int razd = devs[i].Razdel;
				int state = devs[i].Master;
				MirevelDeviceTyp ty = devs[i].Code;
				if (addr == 0 && razd == 0 && state == 0 && ty == 0) break;
				if (razd !=255 ) razd -= PartiteGetSelfNumber();
				if (addr != 0 || razd != 0)
				{
					MirevelDeviceModel dev = null;
					if (razd == 0)
					{
						dev = this;
					}
					else
					{
						foreach (var m in Devices)
						{
							if (m.Razdel == razd) { dev = m; break; }
						}
					}

					if (dev == null)
					{
						// новый раздел
						var mod = AddRazdel(ty, razd, addr);
						if (mod != null) mod.IsMaster = (state != 0);
					}
					else
					{
						MirevelDeviceModel mod = null;
						foreach (var m in Devices)
						{
							if (m.Addr == addr) { mod = m; break; }
						}
						// новое устройство
						if (mod == null) AddRcd(ty, razd, addr, (state != 0));
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Clears relay names, then lets SetRelaysNew fill the 64-slot idx, idxDev and idxRel
		/// arrays for this model and each device, starting from 255 and counting relays in index.
		/// Slots left at 0 get free global indexes before SetRelays writes the result back to every
		/// model.
		/// </summary>
		public void SetRelays()
		{
			int index = 0;
			int[] idx = new int[64];
			int[] idxDev = new int[64];
			int[] idxRel = new int[64];
			for (int i = 0; i < 64; i++)
			{
				idx[i] = 255;
				idxDev[i] = 255;
				idxRel[i] = 255;
				if (i >= 0 && i < 32)
				{
					ReleGroup.NamesDevices[i] = "";
					ReleGroup.NamesOutputs[i] = "";
				}
				else if (i >= 32 && i < 64)
				{
					if (ReleGroup2 != null)
					{
						ReleGroup2.NamesDevices[i - 32] = "";
						ReleGroup2.NamesOutputs[i - 32] = "";
					}
				}
			}

			// Set configuration indexes...
			// ...for the master device 
			SetRelaysNew(this, ref index, ref idx, ref idxDev, ref idxRel);
			// ...for the slave devices
			foreach (var m in Devices) SetRelaysNew(m, ref index, ref idx, ref idxDev, ref idxRel);

			// Check all configurations and cover zeros with new indexes
			int indexG = 0;
			var indArr = GetGlobalIndexesInUse();
			for (int i = 0; i < 64; i++)
			{
				// Each zero slot takes s+1 for the next free s at or after indexG. Example: in-use
				// T,T,F,F gives the first zero slot 3 and the next 4. If no free entry remains,
				// the slot gets indexG unchanged.
				if (idx[i] == 0)
				{
					for (int s = indexG; s < indArr.Length; s++)
					{
						if (!indArr[s])
						{
							indexG = s + 1;
							break;
						}
					}
					idx[i] = indexG;
				}
			}

			// Write indexes for the master device 
			SetRelays(this, idx, idxDev, idxRel);
			// Write indexes for slave devices 
			foreach (var m in Devices) SetRelays(m, idx, idxDev, idxRel);

			// The relay count is split with up to 32 in ReleGroup and the rest in ReleGroup2:
			// index 40 gives 32 and 8, while more than 64 sets ReleGroup2 to 0.
			if (index > 0)
			{
				if (index <= 32)
				{
					ReleGroup.RelaysCount = index;
					if (ReleGroup2 != null) ReleGroup2.RelaysCount = 0;
				}
				else
				{
					ReleGroup.RelaysCount = 32;
					int k = index - 32;
					if (k >= 0 && k <= 32)
					{
						if (ReleGroup2 != null) ReleGroup2.RelaysCount = k;
					}
					else
					{
						if (ReleGroup2 != null) ReleGroup2.RelaysCount = 0;
					}
				}
			}
			else
			{
				ReleGroup.RelaysCount = 0;
				if (ReleGroup2 != null) ReleGroup2.RelaysCount = 0;
			}
		}
	}
}
