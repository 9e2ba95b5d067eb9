/*
 * A modal dialog that collects the data for adding a child item under a device of type _deviceTyp.
 * In most modes the user picks a device type, an optional template, and a serial number, partition
 * or address and count; in Slot mode the user picks a slot instead. The constructor records the
 * mode and the parent type. Callers can then preset SelectedDevice, SelectedSlot, the exclusion
 * flags and the Skp/Smku defaults, because Window_Loaded reads them when it fills the shared
 * combo. Selection changes refresh the templates and Rcd fields, and OkClick saves the template
 * choice to Program.Config before closing with true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using SLib;
using SLib.Miraj.Mirevel;
using static SLib.ExtensionInteger;
using static SLib.ExtensionString;

namespace SolteRex {
	public partial class WindowAddPart : Window {

		/// <summary>
		/// The mode fixed by the constructor. It decides which panels are shown and whether the
		/// device combo holds MirevelDeviceInfo items or slot text.
		/// </summary>
		private DeviceTreeItemTyp _typ;
		private MirevelDeviceTyp _deviceTyp;
		/// <summary>
		/// A preset device type. FillDevicesList preselects it if it appears in the list, and the
		/// SelectedDevice getter falls back to it when nothing is selected.
		/// </summary>
		private MirevelDeviceTyp _deviceTypChildLastAdded;
		/// <summary>
		/// A preset slot, which FillSlotsList preselects when it is among the offered slots.
		/// </summary>
		private MirevelSlot _deviceSlotLastAdded;
		/// <summary>
		/// Rebuilt by every FillTemplatesList call for the current device type; OkClick searches it
		/// by name.
		/// </summary>
		private MirevelTemplatesManager _templateManager;
		/// <summary>
		/// Stays null unless OK is pressed while the template checkbox is enabled and checked.
		/// </summary>
		private MirevelDeviceModel _selectedTemplate;

		public DeviceTreeItemTyp Typ {
			get {
				return _typ;
			}
		}

		/// <summary>
		/// Backed by the serial text box, which is visible only in Sti mode.
		/// </summary>
		public uint Serial {
			get {
				return PART_textEditSerial.Text.ToUInt32Ex();
			}
			set {
				PART_textEditSerial.Text = value.ToStringEx();
			}
		}
		public MirevelDeviceTyp SelectedDevice {
			get {
				// Valid only outside Slot mode, where the combo holds MirevelDeviceInfo items.
				// With nothing selected, the preset from the setter is returned.
				MirevelDeviceInfo value = (MirevelDeviceInfo)PART_comboDeviceTyp.SelectedItem;
				if (value == null) {
					return _deviceTypChildLastAdded;
				}
				return value.Typ;
			}
			set {
				_deviceTypChildLastAdded = value;
			}
		}
		public MirevelSlot SelectedSlot {
			get {
				// Valid only when Typ is Slot. Only FillSlotsList fills this combo with slot text;
				// the other modes fill it with MirevelDeviceInfo items.
				string value = (string)PART_comboDeviceTyp.SelectedItem;
				if (value == Attributes.ToText<MirevelSlot>(MirevelSlot.SD)) {
					return MirevelSlot.SD;
				} else if (value == Attributes.ToText<MirevelSlot>(MirevelSlot.SlotA)) {
					return MirevelSlot.SlotA;
				} else if (value == Attributes.ToText<MirevelSlot>(MirevelSlot.SlotB)) {
					return MirevelSlot.SlotB;
				} else if (value == Attributes.ToText<MirevelSlot>(MirevelSlot.Battery)) {
					return MirevelSlot.Battery;
				} else {
					return MirevelSlot.None;
				}
			}
			set {
				_deviceSlotLastAdded = value;
			}
		}

		public MirevelDeviceModel SelectedTemplate {
			get {
				return _selectedTemplate;
			}
		}


		/// <summary>
		/// Reads and writes the Rcd address box in Rcd mode and the partition address box in every
		/// other mode, so Typ must already be set.
		/// </summary>
		public int Addr {
			get {
				if (Typ == DeviceTreeItemTyp.Rcd) {
					return PART_textEditRcdAddr.Text.ToIntEx();
				} else {
					return PART_textEditRazdelAddr.Text.ToIntEx();
				}
			}
			set {
				if (Typ == DeviceTreeItemTyp.Rcd) {
					PART_textEditRcdAddr.Text = value.ToStringEx();
				} else {
					PART_textEditRazdelAddr.Text = value.ToStringEx();
				}
			}
		}

		/// <summary>
		/// The setter refills the combo with "1" to value and selects the first entry, so the
		/// getter returns the chosen count. For example, value 3 gives items 1, 2 and 3; picking
		/// "3" is index 2, so the getter returns 3.
		/// </summary>
		public int CountRcd {
			get {
				return PART_comboRcdCount.SelectedIndex + 1;
			}
			set {
				PART_comboRcdCount.Items.Clear();
				for (int i = 0; i < value; i++) {
					PART_comboRcdCount.Items.Add((i + 1).ToString());
				}
				PART_comboRcdCount.SelectedIndex = 0;
			}
		}

		public int Razdel {
			get {
				return PART_textEditRazdel.Text.ToIntEx();
			}
			set {
				PART_textEditRazdel.Text = value.ToStringEx();
			}
		}

		/// <summary>
		/// These flags filter the Rcd mode list in Window_Loaded, so they must be set before the
		/// window loads.
		/// </summary>
		public bool IsSmkuExcludedFromList { get; set; }
		public bool IsSkpExcludedFromList { get; set; }
		public bool IsRzeExcludedFromList { get; set; }

		/// <summary>
		/// Defaults that FillRcdSpecific copies into Addr and CountRcd whenever a device type is
		/// chosen in Rcd mode.
		/// </summary>
		public int SkpAddr { get; set; }
		public int SkpCount { get; set; }
		public int SmkuAddr { get; set; }
		public int SmkuCount { get; set; }

		/// <summary>
		/// Both presets start as None, so without caller presets the first list entry is selected.
		/// </summary>
		public WindowAddPart(DeviceTreeItemTyp typ, MirevelDeviceTyp deviceTyp) {
			InitializeComponent();
			Owner = Program.CurrentWindow;
			ShowInTaskbar = false;
			_selectedTemplate = null;
			_typ = typ;
			_deviceTyp = deviceTyp;
			_deviceTypChildLastAdded = MirevelDeviceTyp.None;
			_deviceSlotLastAdded = MirevelSlot.None;
			IsSmkuExcludedFromList = false;
			IsSkpExcludedFromList = false;
			IsRzeExcludedFromList = false;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {

			// All input panels start hidden, and each mode shows only its own panel.
			PART_comboDeviceTyp.Items.Clear();
			PART_stackPanelSerial.Visibility = Visibility.Collapsed;
			PART_stackPanelPartition.Visibility = Visibility.Collapsed;
			PART_stackPanelRcd.Visibility = Visibility.Collapsed;

			switch (Typ) {
				case DeviceTreeItemTyp.Sti: {
						// In Sti mode, the serial panel is shown and given focus.
						List<MirevelDeviceTyp> listAllExcludedSti = ThisAppSupportedDevices.GetAlone();
						if (!FillDevicesList(listAllExcludedSti)) {
							WindowMessageBox.ShowWarning(Application.Current.FindResource("unableAddPeripheralAllAvailable").ToString());
							// Closes the dialog with false. The return skips FillTemplatesList,
							// which would read SelectedItem from an unfilled combo.
							this.DialogResult = false;
							return;
						}
						FillTemplatesList(MirevelDevices.GetTyp(PART_comboDeviceTyp.SelectedItem.ToString()));
						PART_textEditSerial.Focus();
						PART_stackPanelSerial.Visibility = Visibility.Visible;
						break;
					}

				case DeviceTreeItemTyp.Razdel: {
						// Razdel mode offers the parent's RS-485 children, minus those that
						// IsForbiddenRazdelTyp rejects.
						List<MirevelDeviceTyp> listRazdel = MirevelDeviceModelConst.GetChildsRs485(_deviceTyp);
						List<MirevelDeviceTyp> list = new List<MirevelDeviceTyp>();
						foreach (var child in listRazdel) {
							if (!MirevelDeviceModel.IsForbiddenRazdelTyp(child)) {
								list.Add(child);
							}
						}
						if (!FillDevicesList(list)) {
							WindowMessageBox.ShowWarning(Application.Current.FindResource("unableAddPeripheralAllAvailable").ToString());
							this.DialogResult = false;
							return;
						}
						FillTemplatesList(MirevelDevices.GetTyp(PART_comboDeviceTyp.SelectedItem.ToString()));
						PART_stackPanelPartition.Visibility = Visibility.Visible;
						break;
					}
				case DeviceTreeItemTyp.Rcd: {
						List<MirevelDeviceTyp> listRcd = MirevelDeviceModelConst.GetChildsRs485(_deviceTyp);
						List<MirevelDeviceTyp> list = new List<MirevelDeviceTyp>();

						// Smku and SmRzo each follow their own flag; every other child type
						// follows the Skp flag.
						foreach (var child in listRcd) {
							if (child == MirevelDeviceTyp.Smku) {
								if (!(IsSmkuExcludedFromList)) {
									list.Add(child);
								}
							} else if (child == MirevelDeviceTyp.SmRzo) {
								if (!(IsRzeExcludedFromList)) {
									list.Add(child);
								}
							} else {
								if (!(IsSkpExcludedFromList)) {
									list.Add(child);
								}
							}
						}

						if (!FillDevicesList(list)) {
							WindowMessageBox.ShowWarning(Application.Current.FindResource("unableAddPeripheralAllAvailable").ToString());
							this.DialogResult = false;
							return;
						}
						// Address and count come from the initially selected type and are set
						// before the templates.
						FillRcdSpecific(MirevelDevices.GetTyp(PART_comboDeviceTyp.SelectedItem.ToString()));
						FillTemplatesList(MirevelDevices.GetTyp(PART_comboDeviceTyp.SelectedItem.ToString()));
						PART_stackPanelRcd.Visibility = Visibility.Visible;
						break;
					}
				case DeviceTreeItemTyp.Slot: {
						// In Slot mode the combo holds slot text and the template panel is hidden;
						// the break right after this ends the case as a return would.
						if (!FillSlotsList(MirevelDeviceModelConst.GetSlots(_deviceTyp))) {
							WindowMessageBox.ShowWarning(Application.Current.FindResource("unableAddPeripheralAllAvailable").ToString());
							this.DialogResult = false;
						}
						PART_stackPanelTemplates.Visibility = Visibility.Collapsed;
						break;
					}
			}
		}

		private void PART_comboDeviceTyp_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
			if (Typ != DeviceTreeItemTyp.Slot) {
				// The refresh runs only when the new item differs from the combo's Text and that
				// Text is not empty; Window_Loaded fills the templates and Rcd fields itself.
				string oldValue = (sender as ComboBox).Text;
				string newValue = "";
				if ((sender as ComboBox).SelectedItem != null) {
					newValue = (sender as ComboBox).SelectedItem.ToString();
					if ((newValue != oldValue) && (oldValue != "")) {
						if (Typ == DeviceTreeItemTyp.Rcd) {
							FillRcdSpecific(MirevelDevices.GetTyp(newValue));
						}
						FillTemplatesList(MirevelDevices.GetTyp(newValue));
					}
				}
				if (Typ == DeviceTreeItemTyp.Sti) {
					PART_textEditSerial.Focus();
				}
			}
		}

		/// <summary>
		/// Returns false for a null or empty list without touching the combo. Otherwise it replaces
		/// the items and selects the preset type if present, or else the first entry.
		/// </summary>
		private bool FillDevicesList(List<MirevelDeviceTyp> list) {
			if ((list == null) || (list.Count < 1)) {
				return false;
			}
			PART_comboDeviceTyp.Items.Clear();
			MirevelDeviceInfo lastItem = null;
			foreach (var child in list) {
				var item = new MirevelDeviceInfo(child);
				PART_comboDeviceTyp.Items.Add(item);
				if (_deviceTypChildLastAdded == child) {
					lastItem = item;
				}
			}
			if (lastItem == null) {
				lastItem = (MirevelDeviceInfo)PART_comboDeviceTyp.Items[0];
			}
			if (lastItem == null) {
				return false;
			}
			PART_comboDeviceTyp.SelectedItem = lastItem;
			return true;
		}

		/// <summary>
		/// Works like FillDevicesList but stores slot text from Attributes.ToText. Selection
		/// matches by string, which is how the SelectedSlot getter decodes it back.
		/// </summary>
		private bool FillSlotsList(List<MirevelSlot> list) {
			if ((list == null) || (list.Count < 1)) {
				return false;
			}
			PART_comboDeviceTyp.Items.Clear();
			string lastItem = null;
			foreach (var slot in list) {
				PART_comboDeviceTyp.Items.Add(Attributes.ToText(slot));
				if (_deviceSlotLastAdded == slot) {
					lastItem = Attributes.ToText(slot);
				}
			}
			if (lastItem == null) {
				lastItem = (string)PART_comboDeviceTyp.Items[0];
			}
			if (lastItem == null) {
				return false;
			}
			PART_comboDeviceTyp.SelectedItem = lastItem;
			return true;
		}

		/// <summary>
		/// With no templates, the checkbox is unchecked and disabled and the combo shows a single
		/// disabled placeholder, so OkClick skips template handling. Otherwise the checkbox
		/// restores the saved apply flag, and the saved name is selected if it exists, else the
		/// first template. That name is written back to the config at once.
		/// </summary>
		private void FillTemplatesList(MirevelDeviceTyp typDevice) {
			_templateManager = new MirevelTemplatesManager(typDevice, Typ);
			PART_comboTemplates.Items.Clear();
			if (_templateManager.Models.Count < 1) {
				PART_checkBoxTemplate.IsChecked = false;
				PART_checkBoxTemplate.IsEnabled = false;
				PART_comboTemplates.Items.Add(Application.Current.FindResource("noTemplatesSaved").ToString());
				PART_comboTemplates.SelectedIndex = 0;
				PART_comboTemplates.IsEnabled = false;
			} else {
				PART_checkBoxTemplate.IsChecked = Program.Config.AddPartTemplateIsApply;
				PART_checkBoxTemplate.IsEnabled = true;
				PART_comboTemplates.IsEnabled = true;
				string select = "";
				foreach (var template in _templateManager.Models) {
					PART_comboTemplates.Items.Add(template.TemplateName);
					if (Program.Config.AddPartTemplateName == template.TemplateName) {
						select = template.TemplateName;
					}
				}
				if (@select == "") {
					select = (string)PART_comboTemplates.Items[0];
				}
				Program.Config.AddPartTemplateName = select;
				PART_comboTemplates.SelectedItem = select;
			}
		}

		private void FillRcdSpecific(MirevelDeviceTyp typDevice) {
			if (typDevice == MirevelDeviceTyp.Smku) {
				Addr = SmkuAddr;
				CountRcd = SmkuCount;
			} else if (typDevice == MirevelDeviceTyp.SmRzo) {
				Addr = SkpAddr;
				CountRcd = 1;
			} else {
				Addr = SkpAddr;
				CountRcd = SkpCount;
			}
		}

		/// <summary>
		/// Slot mode skips template handling. The apply flag is cleared and set back to true only
		/// when the box is checked, while the selected name is saved either way.
		/// </summary>
		private void OkClick(object sender, RoutedEventArgs e) {
			if (Typ != DeviceTreeItemTyp.Slot) {
				if (PART_checkBoxTemplate.IsEnabled) {
					Program.Config.AddPartTemplateIsApply = false;
					Program.Config.AddPartTemplateName = PART_comboTemplates.SelectedItem.ToString();
					if (PART_checkBoxTemplate.IsChecked.GetValueOrDefault()) {
						_selectedTemplate = _templateManager.Search(Program.Config.AddPartTemplateName);
						Program.Config.AddPartTemplateIsApply = true;
					}
				}
			}
			this.DialogResult = true;
		}

		/// <summary>
		/// Pressing Return in a control that uses this handler acts as pressing OK.
		/// </summary>
		private void Control_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
			if (e.Key == System.Windows.Input.Key.Return) {
				OkClick(null, null);
			}
		}
	}
}
