/*
 * Maintains the partition and relay tables of one device's configuration. RazdelsRefill,
 * SetPartite2 and CheckTimeEntries look up which partition each loop, key, output, radio sensor
 * and zone loop belongs to, then update or check partition data. SetRelaysNew and SetRelays move
 * control outputs into the relay table. SetRelaysNew fills three parallel arrays of up to 64
 * slots; GetGlobalIndexFromCurrent supplies the global number each slot already has. SetRelays
 * then writes those arrays into BlockRelays and BlockRelays2. Every block write sets that block's
 * IsDirty flag only when a stored value actually changes.
 */
namespace SolteRex {
	using System;
	using System.Collections.Generic;
	using System.Windows;

	public partial class MirevelDeviceModel : ModuleNotifyBase, IComparable {
		#region Methods

		/// <summary>
		/// Пересчет типа разделов на основе пользовательских данных
		/// </summary>
		public void RazdelsRefill() {
			// цикл по разделам
			for (int r = 1; r < 16; r++) {
				// Each partition from 1 through 15 starts as NotUsed. Each search below runs only
				// while it is still NotUsed, so the first source found decides the type and the
				// later searches are skipped.
				MirevelPartitionTyp partitionTypNew = MirevelPartitionTyp.NotUsed;

				// поиск шлейфов
				if (partitionTypNew == MirevelPartitionTyp.NotUsed) {
					// Checks all 64 entries of the first partition block's loop table. This also
					// covers radio sensors whose absolute index is below 64.
					for (int s = 0; s < 64; s++) {
						if (this.Config.BlockPartite.Shls[s].Razdel == r) {
							partitionTypNew = MirevelPartitionTyp.Used;
							break;
						}
					}
				}

				// поиск кнопок
				if (partitionTypNew == MirevelPartitionTyp.NotUsed) {
					for (int k = 0; k < 32; k++) {
						if (this.Config.BlockPartite.Keys[k].Razdel == r) {
							partitionTypNew = MirevelPartitionTyp.Used;
							break;
						}
					}
				}

				// поиск выходов
				if (partitionTypNew == MirevelPartitionTyp.NotUsed) {
					// Output indices run over the built-in outputs first, then the remote outputs.
					// For example, 8 built-in outputs and 4 remote ones give indices 0..11, and
					// 8..11 are the remote ones.
					int outputsCount = MirevelDeviceModelConst.GetOutputsCount(this.Typ);
					int outputsRemoteCount = this.GetOutCountRemote();
					int totalOutputsCount = outputsCount + outputsRemoteCount;

					// For the three listed device types the loop breaks on its first pass, so
					// outputs never make a partition Used for them.
					for (int local = 0; local < totalOutputsCount; local++) {
						// для табло выходы из приложения
						if (this.Typ == MirevelDeviceTyp.Tab1A
							|| this.Typ == MirevelDeviceTyp.ShS
							|| this.Typ == MirevelDeviceTyp.PO419_3_DK) {
							break;
						}

						// для рампы проверить 2 блока выходов
						if (local >= outputsCount) {
							// рампа включается не во все разделы и отключается при нажатии КО ШОС-01, нужно учитывать!
							if (this.OutRemoteIsUsed(local - outputsCount, false) == false) {
								// A remote output that OutRemoteIsUsed reports as unused cannot
								// make a partition Used.
								continue;
							}
						}

						if (local < 8) {
							// MaskRazdel holds one bit per partition, so partition 3 is tested
							// with bit value 8 (1 << 3).
							if (((this.Config.BlockPartite.Outputs[local].MaskRazdel & (1 << r)) != 0)) {
								partitionTypNew = MirevelPartitionTyp.Used;
								break;
							}
						} else {
							// новый блок выходов в рампе
							if ((this.Config.BlockPartite3 != null)
								&& (this.Config.BlockPartite3.IsSupportedByFirmware)) {
								// Outputs from index 8 on are read from BlockPartite3, shifted
								// down by 8, and only when that block exists and the firmware
								// supports it.
								if ((this.Config.BlockPartite3.Outputs[local - 8].MaskRazdel & (1 << r)) != 0) {
									partitionTypNew = MirevelPartitionTyp.Used;
									break;
								}
							}
						}
					}
				}

				// поиск радиошлейфов
				if (partitionTypNew == MirevelPartitionTyp.NotUsed) {
					if ((this.Config.BlockDvn != null) && (this.Config.BlockPartite3 != null)
						&& (this.Config.BlockPartite3.IsSupportedByFirmware)) {

						// A radio sensor's absolute loop index is its list value plus the device's
						// own loop count.
						List<int> radioSensorsList = this.GetRadioSensorsListAbsolute(false);
						foreach (int cur in radioSensorsList) {
							int radioIndex = cur + MirevelDeviceModelConst.GetShlsCount(this.Typ);

							// Only indices of 64 and above are checked here, because lower ones
							// were already covered by the first loop search.
							if (radioIndex >= 64) {
								// BlockPartite3.Shls holds absolute indices 64..254, and ShlsEx
								// holds the rest. For example, absolute index 300 reads ShlsEx[300
								// - 64 - 191], which is ShlsEx[45].
								if (radioIndex - 64 < 191) {
									if (this.Config.BlockPartite3.Shls[radioIndex - 64].Razdel == r) {
										partitionTypNew = MirevelPartitionTyp.Used;
										break;
									}
								} else {
									if (this.Config.BlockPartite3.ShlsEx[radioIndex - 64 - 191].Razdel == r) {
										partitionTypNew = MirevelPartitionTyp.Used;
										break;
									}
								}
							}
						}
					}
				}

				// поиск зонных шлейфов
				if (partitionTypNew == MirevelPartitionTyp.NotUsed) {
					// Only ShLS and zeKOM devices scan their zeSTI child devices for zone loops.
					if (this.Typ == MirevelDeviceTyp.ShLS
						|| this.Typ == MirevelDeviceTyp.zeKOM) {

						foreach (MirevelDeviceModel dev in this.Devices) {
							if (dev.Typ == MirevelDeviceTyp.zeSTI) {
								int shlsCountSti = MirevelDeviceModelConst.GetShlsCount(dev.Typ);
								ZeDevice zeSti = dev.GetZeDeviceFromSti();

								if (zeSti != null) {
									for (int j = 0; j < shlsCountSti; j++) {
										// A zone device's loops sit at consecutive absolute
										// indices starting at its IndexInt. They are mapped onto
										// the same three tables as radio sensors.
										int indexMirevelAbsolute = zeSti.IndexInt + j;

										if (indexMirevelAbsolute < 64) {
											if (this.Config.BlockPartite.Shls[indexMirevelAbsolute].Razdel == r) {
												partitionTypNew = MirevelPartitionTyp.Used;
												break;
											}
										} else if (this.Config.BlockPartite3 != null) {
											if ((indexMirevelAbsolute - 64) < 191) {
												if (this.Config.BlockPartite3.Shls[indexMirevelAbsolute - 64].Razdel == r) {
													partitionTypNew = MirevelPartitionTyp.Used;
													break;
												}
											} else {
												if (this.Config.BlockPartite3.ShlsEx[indexMirevelAbsolute - 64 - 191].Razdel == r) {
													partitionTypNew = MirevelPartitionTyp.Used;
													break;
												}
											}
										}
									}
								}
							}
						}
					}
				}

				// The new type is written, and the block marked dirty, only when it differs from
				// the stored type.
				if (this.Config.BlockPartite.Razdels[r].Typ != partitionTypNew) {
					this.Config.BlockPartite.Razdels[r].Typ = partitionTypNew;
					this.Config.BlockPartite.IsDirty = true;
				}

				// блокировка по вторичным разделам, перепись
				this.Config.BlockPartite.Razdels[r].Parent = -1;

				// The parent link is cleared on every pass. It is set again only when a group
				// on/off setting is nonzero. The partition must also be Used, must be one of the
				// device's own partitions (bit set in SelfRazdelMask), and must not be the start
				// partition returned by GetPartitionStart.
				if (this.Config.BlockPartite.ParentOnAll != 0 || this.Config.BlockPartite.ParentOffAll != 0) {
					if (this.Config.BlockPartite.Razdels[r].Typ == MirevelPartitionTyp.Used) {
						int idParent = this.Config.BlockPartite.GetPartitionStart();

						if (r != idParent) {
							if ((this.Config.BlockPartite.SelfRazdelMask & (1 << r)) != 0) {
								this.Config.BlockPartite.Razdels[r].Parent = (sbyte)idParent;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Проставление глоб адресов для реле
		/// </summary>
		private void SetRelaysNew(MirevelDeviceModel model, ref int newMgmIx, ref int[] newGlobal,
			ref int[] newAdr, ref int[] newLocal) {
			// newMgmIx is a cursor shared across calls through ref. Each control output found is
			// written at the cursor, and the cursor then moves on, up to 64 slots. The arrays are
			// filled in place.
			int section = this.PartiteGetSelfNumber();

			int outs = MirevelDeviceModelConst.GetOutputsCount(model.Typ);
			string desc = MirevelDevices.GetDesc(model.Typ);

			// Only one built-in output block is read per device. The order of preference is
			// BlockOutputs, BlockOutputs2, BlockOutputsMars, then BlockSmku.
			if (newMgmIx < 64) {
				// встроенные выходы
				if (model.Config.BlockOutputs != null) {
					DeviceBlockOutputs x = model.Config.BlockOutputs;

					for (int local = 0; local < outs; local++) {
						if (x.Outputs[local].Tactic == OutputTactic.Management) {
							newAdr[newMgmIx] = model.Addr;
							newLocal[newMgmIx] = local;

							// The global number comes from this device's existing relay table. A
							// pair of address and local output that is already placed keeps its
							// number, and a new pair gets 0.
							newGlobal[newMgmIx] = this.GetGlobalIndexFromCurrent(newAdr[newMgmIx], newLocal[newMgmIx]);

							// Slots 0..31 are labelled in ReleGroup and slots 32..63 in
							// ReleGroup2. When ReleGroup2 is null, the upper slots are filled
							// without labels.
							if (newMgmIx >= 0 && newMgmIx < 32) {
								// вывод в первую четверку
								this.ReleGroup.NamesDevices[newMgmIx] =
									Application.Current.FindResource("raz").ToString()
									+ " " + (model.Razdel + section).ToString()
									+ "    [" + model.Addr.ToString() + "] - " + desc;
								// The device label combines the partition number (model.Razdel
								// offset by this device's own partition number), the bus address
								// and the type description.
								this.ReleGroup.NamesOutputs[newMgmIx] = x.Outputs[local].CommonDataBlock.Name;
							} else if (newMgmIx >= 32 && newMgmIx < 64 && this.ReleGroup2 != null) {
								// вывод во вторую четверку
								this.ReleGroup2.NamesDevices[newMgmIx - 32] =
									Application.Current.FindResource("raz").ToString()
									+ " " + (model.Razdel + section).ToString()
									+ "    [" + model.Addr.ToString() + "] - " + desc;
								this.ReleGroup2.NamesOutputs[newMgmIx - 32] = x.Outputs[local].CommonDataBlock.Name;
							}

							newMgmIx++;

							// The break ends only this output loop once all 64 slots are full. The
							// remote-output section below then sees the cursor at 64 and skips
							// too.
							if (newMgmIx >= 64) {
								break;
							}
						}
					}
				} else if (model.Config.BlockOutputs2 != null) {
					// Same filling as the block above, reading BlockOutputs2.
					DeviceBlockOutputs2 x = model.Config.BlockOutputs2;

					for (int local = 0; local < outs; local++) {
						if (x.Outputs[local].Tactic == OutputTactic.Management) {
							newAdr[newMgmIx] = model.Addr;
							newLocal[newMgmIx] = local;

							newGlobal[newMgmIx] = this.GetGlobalIndexFromCurrent(newAdr[newMgmIx], newLocal[newMgmIx]);

							if (newMgmIx >= 0 && newMgmIx < 32) {
								// вывод в первую четверку
								this.ReleGroup.NamesDevices[newMgmIx] =
									Application.Current.FindResource("raz").ToString()
									+ " " + (model.Razdel + section).ToString()
									+ "    [" + model.Addr.ToString() + "] - " + desc;
								this.ReleGroup.NamesOutputs[newMgmIx] = x.Outputs[local].CommonDataBlock.Name;
							} else if (newMgmIx >= 32 && newMgmIx < 64 && this.ReleGroup2 != null) {
								// вывод во вторую четверку
								this.ReleGroup2.NamesDevices[newMgmIx - 32] =
									Application.Current.FindResource("raz").ToString()
									+ " " + (model.Razdel + section).ToString()
									+ "    [" + model.Addr.ToString() + "] - " + desc;
								this.ReleGroup2.NamesOutputs[newMgmIx - 32] = x.Outputs[local].CommonDataBlock.Name;
							}

							newMgmIx++;

							if (newMgmIx >= 64) {
								break;
							}
						}
					}
				} else if (model.Config.BlockOutputsMars != null) {
					// Same filling as the block above, reading BlockOutputsMars.
					DeviceBlockOutputsMars x = model.Config.BlockOutputsMars;

					for (int local = 0; local < outs; local++) {
						if (x.Outputs[local].Tactic == OutputTactic.Management) {
							newAdr[newMgmIx] = model.Addr;
							newLocal[newMgmIx] = local;

							newGlobal[newMgmIx] = this.GetGlobalIndexFromCurrent(newAdr[newMgmIx], newLocal[newMgmIx]);

							if (newMgmIx >= 0 && newMgmIx < 32) {
								// вывод в первую четверку
								this.ReleGroup.NamesDevices[newMgmIx] =
									Application.Current.FindResource("raz").ToString()
									+ " " + (model.Razdel + section).ToString()
									+ "    [" + model.Addr.ToString() + "] - " + desc;
								this.ReleGroup.NamesOutputs[newMgmIx] = x.Outputs[local].CommonDataBlock.Name;
							} else if (newMgmIx >= 32 && newMgmIx < 64 && this.ReleGroup2 != null) {
								// вывод во вторую четверку
								this.ReleGroup2.NamesDevices[newMgmIx - 32] =
									Application.Current.FindResource("raz").ToString()
									+ " " + (model.Razdel + section).ToString()
									+ "    [" + model.Addr.ToString() + "] - " + desc;
								this.ReleGroup2.NamesOutputs[newMgmIx - 32] = x.Outputs[local].CommonDataBlock.Name;
							}

							newMgmIx++;

							if (newMgmIx >= 64) {
								break;
							}
						}
					}
				} else if (model.Config.BlockSmku != null) {
					DeviceBlockSmku x = model.Config.BlockSmku;

					for (int local = 0; local < outs; local++) {
						// Smku channels count as control outputs when their Mode is Management
						// rather than by a tactic.
						if (x.Channels[local].Mode == MirevelChannelModeSmku.Management) {
							newAdr[newMgmIx] = model.Addr;
							newLocal[newMgmIx] = local;

							newGlobal[newMgmIx] = this.GetGlobalIndexFromCurrent(newAdr[newMgmIx], newLocal[newMgmIx]);

							if (newMgmIx >= 0 && newMgmIx < 32) {
								// вывод в первую четверку
								this.ReleGroup.NamesDevices[newMgmIx] =
									Application.Current.FindResource("raz").ToString()
									+ " " + (model.Razdel + section).ToString()
									+ "    [" + model.Addr.ToString() + "] - " + desc;
								// Smku channels carry no names, so the output label is the "out"
								// resource plus a 1-based channel number.
								this.ReleGroup.NamesOutputs[newMgmIx] =
									Application.Current.FindResource("out").ToString() + " " + (local + 1).ToString();
							} else if (newMgmIx >= 32 && newMgmIx < 64 && this.ReleGroup2 != null) {
								// вывод во вторую четверку
								this.ReleGroup2.NamesDevices[newMgmIx - 32] =
									Application.Current.FindResource("raz").ToString()
									+ " " + (model.Razdel + section).ToString()
									+ "    [" + model.Addr.ToString() + "] - " + desc;
								this.ReleGroup2.NamesOutputs[newMgmIx - 32] =
									Application.Current.FindResource("out").ToString() + " " + (local + 1).ToString();
							}

							newMgmIx++;

							if (newMgmIx >= 64) {
								break;
							}
						}
					}
				}
			}

			// радиорасширитель рампы 32 выхода
			if (newMgmIx < 64) {
				// встроенные в рампы выходы
				MirevelDeviceModel subModel = model;

				// STI работает по-другому
				if (model.Typ == MirevelDeviceTyp.zeSTI) {
					// For a zeSTI device, remote outputs are read from its DeviceSti rather than
					// from the model itself.
					subModel = model.DeviceSti;
				}

				if ((subModel.Config.BlockOutputs2Remote != null)
					&& (subModel.Config.BlockOutputs2Remote.IsSupportedByFirmware)
					&& (subModel.Config.BlockDvn != null)) {
					if (model.IsOutletExistAbsolute() || model.Typ == MirevelDeviceTyp.zeSTI) {
						// An ordinary device takes remote outputs from 0 up to
						// GetOutCountRemoteExcludingZe. A zeSTI device takes the range from that
						// count up to GetOutCountRemote.
						int indexMin = 0, indexMax = subModel.GetOutCountRemoteExcludingZe();

						if (model.Typ == MirevelDeviceTyp.zeSTI) {
							indexMin = subModel.GetOutCountRemoteExcludingZe();
							indexMax = subModel.GetOutCountRemote();
						}

						DeviceBlockOutputs2Remote x = subModel.Config.BlockOutputs2Remote;

						// цикл по встроенным выходам
						for (int j = indexMin; j < indexMax; j++) {
							// OutRemoteIsUsed is always asked on the model, even when the block
							// comes from DeviceSti.
							if (model.OutRemoteIsUsed(j, false)) {
								if (x.Outputs[j].Tactic == OutputTactic.Management) {
									if (model.Typ == MirevelDeviceTyp.zeSTI) {
										// zeSTI remote outputs are stored with address 0, and
										// their local numbers are offset by the output count of
										// DeviceSti's type.
										newAdr[newMgmIx] = 0;
										outs = MirevelDeviceModelConst.GetOutputsCount(model.DeviceSti.Typ);
									} else {
										newAdr[newMgmIx] = model.Addr;
									}

									// Remote outputs follow the built-in ones in local numbering.
									// For example, with 4 built-in outputs, remote output 2 gets
									// local number 6.
									newLocal[newMgmIx] = outs + j;
									newGlobal[newMgmIx] = this.GetGlobalIndexFromCurrent(newAdr[newMgmIx],
										newLocal[newMgmIx]);

									if (newMgmIx >= 0 && newMgmIx < 32) {
										// вывод в первую четверку
										this.ReleGroup.NamesDevices[newMgmIx] =
											Application.Current.FindResource("raz").ToString()
											+ " " + (model.Razdel + section).ToString()
											+ "    [" + model.Addr.ToString() + "] - " + desc;
										this.ReleGroup.NamesOutputs[newMgmIx] = x.Outputs[j].CommonDataBlock.Name;
									} else if (newMgmIx >= 32 && newMgmIx < 64 && this.ReleGroup2 != null) {
										// вывод во вторую четверку
										this.ReleGroup2.NamesDevices[newMgmIx - 32] =
											Application.Current.FindResource("raz").ToString()
											+ " " + (model.Razdel + section).ToString()
											+ "    [" + model.Addr.ToString() + "] - " + desc;
										this.ReleGroup2.NamesOutputs[newMgmIx - 32] = x.Outputs[j].CommonDataBlock.Name;
									}

									newMgmIx++;

									if (newMgmIx >= 64) {
										break;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Запись реле
		/// </summary>
		private void SetRelays(MirevelDeviceModel model, int[] newGlobal, int[] newAdr, int[] newLocal) {
			// записать блок
			DeviceBlockRelays x1 = model.Config.BlockRelays;
			// Array entries 0..31 go to BlockRelays and entries 32..63 to BlockRelays2, so the
			// arrays must hold 64 entries whenever BlockRelays2 exists.
			if (x1 != null) {
				for (int local = 0; local < 32; local++) {
					// Each field is compared first, so IsDirty is raised only by a real change.
					if (x1.Relays[local].Global != newGlobal[local]) {
						x1.Relays[local].Global = newGlobal[local];
						x1.IsDirty = true;
					}

					if (x1.Relays[local].Adr != newAdr[local]) {
						x1.Relays[local].Adr = newAdr[local];
						x1.IsDirty = true;
					}

					if (x1.Relays[local].Local != newLocal[local]) {
						x1.Relays[local].Local = newLocal[local];
						x1.IsDirty = true;
					}
				}
			}

			// записать блок 2
			DeviceBlockRelays2 x2 = model.Config.BlockRelays2;
			if (x2 != null) {
				for (int local = 0; local < 32; local++) {
					if (x2.Relays[local].Global != newGlobal[32 + local]) {
						x2.Relays[local].Global = newGlobal[32 + local];
						x2.IsDirty = true;
					}

					if (x2.Relays[local].Adr != newAdr[32 + local]) {
						x2.Relays[local].Adr = newAdr[32 + local];
						x2.IsDirty = true;
					}

					if (x2.Relays[local].Local != newLocal[32 + local]) {
						x2.Relays[local].Local = newLocal[32 + local];
						x2.IsDirty = true;
					}
				}
			}
		}

		/// <summary>
		/// Получение глоб. адреса
		/// </summary>
		public int GetGlobalIndexFromCurrent(int adr, int local) {
			// Searches the relay table for a placed relay matching both address and local output,
			// and returns its global number. It returns 0 when none matches.
			DeviceBlockRelays x1 = this.Config.BlockRelays;
			DeviceBlockRelays2 x2 = this.Config.BlockRelays2;

			// Global numbers go up to 32 with only the first relay block, or up to 64 when
			// BlockRelays2 exists.
			int globalMax = 32;

			if (x2 != null) {
				globalMax = 64;
			}

			for (int i = 0; i < 32; i++) {
				switch (x1.Relays[i].Global) {
					// Global values 0 and 255 mark an empty relay slot, which is skipped.
					case 0:
					case 255:
						continue;

					default:
						// An out-of-range global is traced as an error and skipped instead of
						// being matched.
						if ((x1.Relays[i].Global < 0) || (x1.Relays[i].Global > globalMax)) {
							Program.TraceMod(DebugLevel.Error, "Model",
								"Ошибка GetGlobalIndexFromCurrent, параметр индекса за пределами нормы в поиске!  ");
						} else {
							if ((x1.Relays[i].Adr == adr) && (x1.Relays[i].Local == local)) {
								return x1.Relays[i].Global;
							}
						}

						break;
				}
			}

			if (x2 != null) {
				for (int i = 0; i < 32; i++) {
					switch (x2.Relays[i].Global) {
						case 0:
						case 255:
							continue;

						default:
							if ((x2.Relays[i].Global < 0) || (x2.Relays[i].Global > globalMax)) {
								Program.TraceMod(DebugLevel.Error, "Model",
									"Ошибка GetGlobalIndexFromCurrent, параметр индекса за пределами нормы в поиске 2!  ");
							} else {
								if ((x2.Relays[i].Adr == adr) && (x2.Relays[i].Local == local)) {
									return x2.Relays[i].Global;
								}
							}

							break;
					}
				}
			}

			// 0 means the pair has no global number yet.
			return 0;
		}

		/// <summary>
		/// Занятость глоб. адреса
		/// </summary>
		public bool[] GetGlobalIndexesInUse() {
			// Builds an occupancy map of global numbers in which result[g - 1] is true when number
			// g is taken. For example, global 5 marks result[4].
			DeviceBlockRelays2 x2 = this.Config.BlockRelays2;

			int globalMax = 32;

			if (x2 != null) {
				globalMax = 64;
			}

			bool[] result = new bool[globalMax];

			// обычные выходы
			for (int i = 0; i < globalMax; i++) {
				int tmp = 0;

				// A relay slot that GetRelayAbsolute cannot supply counts as 0, that is, free.
				DeviceBlockRelay x1 = this.GetRelayAbsolute(i);

				if (x1 != null) {
					tmp = x1.Global;
				}

				switch (tmp) {
					case 0:
					case 255:
						continue;

					default:
						if ((tmp < 0) || (tmp > globalMax)) {
							Program.TraceMod(DebugLevel.Error, "App",
								string.Format("Ошибка GetGlobalIndexesInUse, параметр индекса выхода {0} за пределами нормы: {1}!  ", i, tmp));
						} else if (result[tmp - 1] == true) {
							Program.TraceMod(DebugLevel.Error, "App",
								string.Format("Ошибка GetGlobalIndexesInUse, параметр индекса выхода {0} встречается повторно: {1}!  ", i, tmp));
						} else {
							result[tmp - 1] = true;
						}

						break;
				}
			}

			// телеметрия
			DeviceBlockTelemEasy x3 = this.Config.BlockTelemEasy;

			// Simple telemetry channels draw from the same global numbering, so their indices
			// 1..32 are marked in the same map. A number already taken by a relay is reported as a
			// duplicate.
			if (x3 != null) {
				if (x3.IsSupportedByFirmware) {
					int globalMax3 = 32;

					for (int k = 0; k < globalMax3; k++) {
						byte tmp = x3.TelemChannelsEasy[k].GlobalIndexEasy;

						switch (tmp) {
							case 0:
							case 255:
								continue;

							default:
								if ((tmp < 0) || (tmp > globalMax3)) {
									Program.TraceMod(DebugLevel.Error, "App",
										string.Format("Ошибка GetGlobalIndexesInUse, индекс измерения {0} за пределами нормы: {1}!  ", k, tmp));
								} else if (result[tmp - 1] == true) {
									Program.TraceMod(DebugLevel.Error, "App",
										string.Format("Ошибка GetGlobalIndexesInUse, индекс измерения {0} встречается повторно: {1}!  ", k, tmp));
								} else {
									result[tmp - 1] = true;
								}

								break;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// For each of the device's own partitions 0..15, ModeOnShl names the loop index that
		/// switches the partition. That entry is kept only if a local loop, radio sensor or zone
		/// loop of the same index still belongs to that partition. Otherwise it is reset to 0xff.
		/// </summary>
		public void SetPartite2() {
			if (this.Config.BlockPartite2 != null) {
				if (this.Config.BlockPartite2.IsSupportedByFirmware != false) {
					if (this.Config.BlockPartite != null) {
						for (int razdel = 0; razdel < 16; razdel++) {
							if ((this.Config.BlockPartite.SelfRazdelMask & (1 << razdel)) != 0) {
								// раздел собственный
								bool keepShl = false;

								// шлейфы
								for (int i = 0; i < MirevelDeviceModelConst.GetShlsCount(this.Typ); i++) {
									// Local loops are checked at their own index in the first
									// partition block.
									if ((this.Config.BlockPartite.Shls[i].Razdel == razdel)
										&& (this.Config.BlockPartite2.ModeOnShl[razdel] == i)) {
										keepShl = true;

										break;
									}
								}

								// радиошлейфы
								if (this.Config.BlockDvn != null) {
									List<int> radioSensorsList = this.GetRadioSensorsListAbsolute(false);
									foreach (int cur in radioSensorsList) {
										int radioIndex = cur + MirevelDeviceModelConst.GetShlsCount(this.Typ);

										// Radio sensors are mapped by absolute index, as in
										// RazdelsRefill. Indices below 64 use the first block, and
										// higher ones use BlockPartite3.Shls or ShlsEx.
										if (radioIndex < 64) {
											if ((this.Config.BlockPartite.Shls[radioIndex].Razdel == razdel)
												&& (this.Config.BlockPartite2.ModeOnShl[razdel] == radioIndex)) {
												keepShl = true;
												break;
											}
										} else {
											// проверка дополнительных шлейфов PART3
											if (this.Config.BlockPartite3 != null) {
												if ((radioIndex - 64) < 191) {
													if ((this.Config.BlockPartite3.Shls[radioIndex - 64].Razdel == razdel)
													   && (this.Config.BlockPartite2.ModeOnShl[razdel] == radioIndex)) {
														keepShl = true;
														break;
													}
												} else {
													if ((this.Config.BlockPartite3.ShlsEx[radioIndex - 64 - 191].Razdel ==
														 razdel) && (this.Config.BlockPartite2.ModeOnShl[razdel] == radioIndex)) {
														keepShl = true;
														break;
													}
												}
											}
										}
									}
								}

								// зональные шлейфы
								if (this.Typ == MirevelDeviceTyp.ShLS || this.Typ == MirevelDeviceTyp.zeKOM) {
									foreach (MirevelDeviceModel dev in this.Devices) {
										if (dev.Typ == MirevelDeviceTyp.zeSTI) {
											int shlsCountSti = MirevelDeviceModelConst.GetShlsCount(dev.Typ);
											ZeDevice zeSti = dev.GetZeDeviceFromSti();

											if (zeSti != null) {
												// цикл по зонам
												for (int j = 0; j < shlsCountSti; j++) {
													// Zone loops of zeSTI child devices are mapped by
													// IndexInt plus the zone number, like radio sensors.
													int indexMirevelAbsolute = zeSti.IndexInt + j;

													if (indexMirevelAbsolute < 64) {
														if ((this.Config.BlockPartite.Shls[indexMirevelAbsolute].Razdel == razdel)
															&& (this.Config.BlockPartite2.ModeOnShl[razdel] == indexMirevelAbsolute)) {
															keepShl = true;
															break;
														}
													} else {
														// проверка дополнительных шлейфов PART3
														if (this.Config.BlockPartite3 != null) {
															if ((indexMirevelAbsolute - 64) < 191) {
																if ((this.Config.BlockPartite3.Shls[indexMirevelAbsolute - 64].Razdel == razdel)
																	&& (this.Config.BlockPartite2.ModeOnShl[razdel] == indexMirevelAbsolute)) {
																	keepShl = true;
																	break;
																}
															} else {
																if ((this.Config.BlockPartite3.ShlsEx[indexMirevelAbsolute - 64 - 191].Razdel == razdel)
																	&& (this.Config.BlockPartite2.ModeOnShl[razdel] == indexMirevelAbsolute)) {
																	keepShl = true;
																	break;
																}
															}
														}
													}
												}
											}
										}
									}
								}

								// 0xff is written as the "no loop" value, and only when the stored
								// entry is not already 0xff.
								if ((keepShl == false) && (this.Config.BlockPartite2.ModeOnShl[razdel] != 0xff)) {
									this.Config.BlockPartite2.ModeOnShl[razdel] = 0xff;
									this.Config.BlockPartite2.IsDirty = true;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks the entry delay for loops whose type is Охранный and whose Pause flag is set.
		/// With BlockPartite2 supported, this is the per-partition TimeEntry2. It collects one
		/// warning line for each such loop whose partition has zero delay.
		/// </summary>
		public void CheckTimeEntries() {
			string errMsgShl = "";

			if ((this.Config.BlockPartite != null) && (this.Config.BlockPartite2 != null)
				&& (this.Config.BlockPartite2.IsSupportedByFirmware != false)) {
				// шлейфы
				for (int i = 0; i < MirevelDeviceModelConst.GetShlsCount(this.Typ); i++) {
					DeviceBlockShl x = this.ShlCommonBlockGet(i);

					if ((x.Typ == MirevelShlTyp.Охранный) && (x.Pause == true)) {
						// The partition number indexes TimeEntry2 directly.
						byte shlsRazdel = this.Config.BlockPartite.Shls[i].Razdel;

						if (this.Config.BlockPartite2.TimeEntry2[shlsRazdel] == 0) {
							errMsgShl += Application.Current.FindResource("razSmall").ToString() + " " +
								shlsRazdel.ToString() + " (" + Application.Current.FindResource("loopSmall").ToString() + " " +
								(this.ShleifsIndex + i + 1).ToString() + ")\n";
						}
					}
				}

				// радиошлейфы
				if (this.Config.BlockDvn != null) {
					List<int> radioSensorsList = this.GetRadioSensorsListAbsolute(false);
					foreach (int cur in radioSensorsList) {
						int radioIndex = cur + MirevelDeviceModelConst.GetShlsCount(this.Typ);

						DeviceBlockShl x = this.GetRadioSensorsBlockShlAbsolute(cur);

						if ((x.Typ == MirevelShlTyp.Охранный) && (x.Pause == true)) {
							// раздел радиошлейфа
							byte shlsRazdel = (byte)this.PartiteGetSelfNumber();

							if (radioIndex < 64) {
								shlsRazdel = this.Config.BlockPartite.Shls[radioIndex].Razdel;
							} else {
								if (this.Config.BlockPartite3 != null) {
									if ((radioIndex - 64) < 191) {
										shlsRazdel = this.Config.BlockPartite3.Shls[radioIndex - 64].Razdel;
									} else {
										shlsRazdel = this.Config.BlockPartite3.ShlsEx[radioIndex - 64 - 191].Razdel;
									}
								}
							}

							if (this.Config.BlockPartite2.TimeEntry2[shlsRazdel] == 0) {
								errMsgShl += Application.Current.FindResource("razSmall").ToString() + " " +
									shlsRazdel.ToString() + " (" + Application.Current.FindResource("sensorSmall").ToString() + " " +
									(radioIndex + 1).ToString() + ")\n";
							}
						}
					}
				}

				// The warning appears once, and only when at least one loop was found.
				if (errMsgShl != "") {
					WindowMessageBox.ShowWarning(Application.Current.FindResource("shlsSetDisarmDelay").ToString() + "\n" + errMsgShl);
				}
			} else {
				// Without per-partition delays there is one shared TimeEntry. With BlockShls, a
				// zero value only produces a warning.
				if (this.Config.BlockShls != null) {
					if (this.Config.BlockShls.TimeEntry == 0) {
						WindowMessageBox.ShowWarning(Application.Current.FindResource("helpSetDelNonZero").ToString());
					}
				} else {
					bool haveAutoShl = false;

					if (this.Config.BlockShlsMars != null) {
						for (int i = 0; i < MirevelDeviceModelConst.GetShlsCount(this.Typ); i++) {
							DeviceBlockShl x = this.ShlCommonBlockGet(i);

							if ((x.Typ == MirevelShlTyp.Охранный) && (x.Pause == true)) {
								haveAutoShl = true;

								break;
							}
						}

						// With BlockShlsMars, a zero delay is raised to 1 without a message, but
						// only when at least one delayed security loop exists.
						if (this.Config.BlockShlsMars.TimeEntry == 0 & haveAutoShl == true) {
							this.Config.BlockShlsMars.TimeEntry = 1;
							this.Config.BlockShlsMars.IsDirty = true;
						}
					}
				}
			}
		}

		#endregion
	}
}
