/*
 * Loads the schedule and option settings from the application's HKLM registry key into the form's
 * controls, and carries out the actions the form starts: switching the phone radio on or off
 * through TAPI, setting the Bluetooth mode, setting a timed switch-off, and editing the startup
 * shortcut. Phone on and off work runs on a new worker thread. The boThreadRunning flag is set
 * before that thread starts and cleared as the worker's last step, and the Bluetooth handlers do
 * nothing while it is set or while boLicensed is false. Workers update the form only through
 * Invoke. Each method that opens a registry handle closes it itself, and a zero handle skips all
 * of that method's registry work.
 */
using System;
using System.Text;
using System.Threading;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.WindowsCE.Forms;
using System.Media;
using Microsoft.Win32;
using EvveRix.MyRegistry;
using OpenNETCF.Tapi;
using EvveRix.MyRegistration;
using ReflectionIT;
using ReflectionIT.Windows.Forms;

namespace mPhoneSchedule
{
	public partial class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Copies every stored setting onto its control. Entries whose names start with No or DoNot
		/// are stored inverted: a value of 1 unticks the box, and any other value ticks it. The
		/// plain flags work the other way, so that 1 ticks the box. Start and end times are stored
		/// as "HH:MM" text.
		/// </summary>
		void myLoadRegistry()
		{
			uint inRKey;
			string stEntry = "";		
			int inEntry = 0;
			// When the key cannot be opened, nothing is loaded and every control keeps its current
			// value.
			inRKey = myRegistry.OpenKey("HKLM", stAppKey);
			if (inRKey != 0) 
			{
				// Monday Schedule
				inEntry = myRegistry.ReadDWord(inRKey, "DoNotUseMonForAll");
				// A value of 1 means each day keeps its own times. Any other value turns on the
				// Monday-for-all mode, which later decides whether Tuesday to Sunday can be
				// edited.
				if (inEntry == 1) 
				{
					chkUseMonForAllDays.Checked = false;
				} 
				else 
				{
					chkUseMonForAllDays.Checked = true;
				}	

				// One Time variable is reused for every parsed start and end time below.
				Time tmp;  
				tmp = new Time();
                   
				inEntry = myRegistry.ReadDWord(inRKey, "NoMonSch");
				if (inEntry == 1) 
				{
					chkMon.Checked = false;
				} 
				else 
				{
					chkMon.Checked = true;
				}	
				// An empty string gives the default times, 07:30 for the start and 22:30 for the
				// end.
				stEntry = myRegistry.ReadString(inRKey, "MonSchOn");
				if (stEntry.Length == 0) 
				{
					stEntry = "07:30";
				}
				// Characters 0–1 give the hour and characters 3–4 give the minute, so "07:30"
				// gives hour 7 and minute 30. The separator at index 2 is never checked. Text
				// shorter than five characters, or containing non-digits, makes Substring or
				// ToInt16 throw, and nothing in this method catches that.
				tmp = new Time(System.Convert.ToInt16(stEntry.Substring(0, 2)), System.Convert.ToInt16(stEntry.Substring(3, 2))); 
				tbxMonOn.Time = tmp;
				stEntry = myRegistry.ReadString(inRKey, "MonSchOff");
				if (stEntry.Length == 0) 
				{
					stEntry = "22:30";
				}
				tmp = new Time(System.Convert.ToInt16(stEntry.Substring(0, 2)), System.Convert.ToInt16(stEntry.Substring(3, 2))); 
				tbxMonOff.Time = tmp;
				// Monday's boxes depend only on chkMon, because Monday is the day the others copy
				// from when Monday-for-all is on.
				if (chkMon.Checked) 
				{
					tbxMonOn.Enabled = true;
					tbxMonOff.Enabled = true;
					tbxMonOn.BackColor = System.Drawing.SystemColors.Window;
					tbxMonOff.BackColor = System.Drawing.SystemColors.Window;
				} 
				else 
				{
					tbxMonOn.Enabled = false;
					tbxMonOff.Enabled = false;
					tbxMonOn.BackColor = System.Drawing.SystemColors.ScrollBar;
					tbxMonOff.BackColor = System.Drawing.SystemColors.ScrollBar;
				}
				
				// Tuesday Schedule
				inEntry = myRegistry.ReadDWord(inRKey, "NoTueSch");
				if (inEntry == 1) 
				{
					chkTue.Checked = false;
				} 
				else 
				{
					chkTue.Checked = true;
				}	
				stEntry = myRegistry.ReadString(inRKey, "TueSchOn");
				if (stEntry.Length == 0) 
				{
					stEntry = "07:30";
				}
				tmp = new Time(System.Convert.ToInt16(stEntry.Substring(0, 2)), System.Convert.ToInt16(stEntry.Substring(3, 2))); 
				tbxTueOn.Time = tmp;
				stEntry = myRegistry.ReadString(inRKey, "TueSchOff");
				if (stEntry.Length == 0) 
				{
					stEntry = "22:30";
				}
				tmp = new Time(System.Convert.ToInt16(stEntry.Substring(0, 2)), System.Convert.ToInt16(stEntry.Substring(3, 2))); 
				tbxTueOff.Time = tmp;
				// A day's time boxes can be edited only when the day is ticked and Monday-for-all
				// is off. In every other case they are disabled and given the ScrollBar colour, so
				// they look grey.
				if (chkTue.Checked) 
				{
					if (!chkUseMonForAllDays.Checked) 
					{
						tbxTueOn.Enabled = true;
						tbxTueOff.Enabled = true;
						tbxTueOn.BackColor = System.Drawing.SystemColors.Window;
						tbxTueOff.BackColor = System.Drawing.SystemColors.Window;
					}
					else 
					{
						tbxTueOn.Enabled = false;
						tbxTueOff.Enabled = false;
						tbxTueOn.BackColor = System.Drawing.SystemColors.ScrollBar;
						tbxTueOff.BackColor = System.Drawing.SystemColors.ScrollBar;
					}
				} 
				else 
				{
					tbxTueOn.Enabled = false;
					tbxTueOff.Enabled = false;
					tbxTueOn.BackColor = System.Drawing.SystemColors.ScrollBar;
					tbxTueOff.BackColor = System.Drawing.SystemColors.ScrollBar;
				}
				// Wednesday Schedule
				inEntry = myRegistry.ReadDWord(inRKey, "NoWedSch");
				if (inEntry == 1) 
				{
					chkWed.Checked = false;
				} 
				else 
				{
					chkWed.Checked = true;
				}	
				// Wednesday through Sunday repeat the Tuesday steps with their own entry names.
				// Any change to that pattern has to be made in all six day blocks.
				stEntry = myRegistry.ReadString(inRKey, "WedSchOn");
				if (stEntry.Length == 0) 
				{
					stEntry = "07:30";
				}
				tmp = new Time(System.Convert.ToInt16(stEntry.Substring(0, 2)), System.Convert.ToInt16(stEntry.Substring(3, 2))); 
				tbxWedOn.Time = tmp;
				stEntry = myRegistry.ReadString(inRKey, "WedSchOff");
				if (stEntry.Length == 0) 
				{
					stEntry = "22:30";
				}
				tmp = new Time(System.Convert.ToInt16(stEntry.Substring(0, 2)), System.Convert.ToInt16(stEntry.Substring(3, 2))); 
				tbxWedOff.Time = tmp;
				if (chkWed.Checked) 
				{
					if (!chkUseMonForAllDays.Checked) 
					{
						tbxWedOn.Enabled = true;
						tbxWedOff.Enabled = true;
						tbxWedOn.BackColor = System.Drawing.SystemColors.Window;
						tbxWedOff.BackColor = System.Drawing.SystemColors.Window;
					}
					else 
					{
						tbxWedOn.Enabled = false;
						tbxWedOff.Enabled = false;
						tbxWedOn.BackColor = System.Drawing.SystemColors.ScrollBar;
						tbxWedOff.BackColor = System.Drawing.SystemColors.ScrollBar;
					}
				} 
				else 
				{
					tbxWedOn.Enabled = false;
					tbxWedOff.Enabled = false;
					tbxWedOn.BackColor = System.Drawing.SystemColors.ScrollBar;
					tbxWedOff.BackColor = System.Drawing.SystemColors.ScrollBar;
				}
				// Thursday Schedule

				inEntry = myRegistry.ReadDWord(inRKey, "NoThuSch");
				if (inEntry == 1) 
				{
					chkThu.Checked = false;
				} 
				else 
				{
					chkThu.Checked = true;
				}	
				stEntry = myRegistry.ReadString(inRKey, "ThuSchOn");
				if (stEntry.Length == 0) 
				{
					stEntry = "07:30";
				}
				tmp = new Time(System.Convert.ToInt16(stEntry.Substring(0, 2)), System.Convert.ToInt16(stEntry.Substring(3, 2))); 
				tbxThuOn.Time = tmp;
				stEntry = myRegistry.ReadString(inRKey, "ThuSchOff");
				if (stEntry.Length == 0) 
				{
					stEntry = "22:30";
				}
				tmp = new Time(System.Convert.ToInt16(stEntry.Substring(0, 2)), System.Convert.ToInt16(stEntry.Substring(3, 2))); 
				tbxThuOff.Time = tmp;
				if (chkThu.Checked) 
				{
					if (!chkUseMonForAllDays.Checked) 
					{
						tbxThuOn.Enabled = true;
						tbxThuOff.Enabled = true;
						tbxThuOn.BackColor = System.Drawing.SystemColors.Window;
						tbxThuOff.BackColor = System.Drawing.SystemColors.Window;
					}
					else 
					{
						tbxThuOn.Enabled = false;
						tbxThuOff.Enabled = false;
						tbxThuOn.BackColor = System.Drawing.SystemColors.ScrollBar;
						tbxThuOff.BackColor = System.Drawing.SystemColors.ScrollBar;				
					}
				} 
				else 
				{
					tbxThuOn.Enabled = false;
					tbxThuOff.Enabled = false;
					tbxThuOn.BackColor = System.Drawing.SystemColors.ScrollBar;
					tbxThuOff.BackColor = System.Drawing.SystemColors.ScrollBar;
				}
				// Friday Schedule

				inEntry = myRegistry.ReadDWord(inRKey, "NoFriSch");
				if (inEntry == 1) 
				{
					chkFri.Checked = false;
				} 
				else 
				{
					chkFri.Checked = true;
				}	
				stEntry = myRegistry.ReadString(inRKey, "FriSchOn");
				if (stEntry.Length == 0) 
				{
					stEntry = "07:30";
				}
				tmp = new Time(System.Convert.ToInt16(stEntry.Substring(0, 2)), System.Convert.ToInt16(stEntry.Substring(3, 2))); 
				tbxFriOn.Time = tmp;
				stEntry = myRegistry.ReadString(inRKey, "FriSchOff");
				if (stEntry.Length == 0) 
				{
					stEntry = "22:30";
				}
				tmp = new Time(System.Convert.ToInt16(stEntry.Substring(0, 2)), System.Convert.ToInt16(stEntry.Substring(3, 2))); 
				tbxFriOff.Time = tmp;
				if (chkFri.Checked) 
				{
					if (!chkUseMonForAllDays.Checked) 
					{
						tbxFriOn.Enabled = true;
						tbxFriOff.Enabled = true;
						tbxFriOn.BackColor = System.Drawing.SystemColors.Window;
						tbxFriOff.BackColor = System.Drawing.SystemColors.Window;
					}
					else 
					{
						tbxFriOn.Enabled = false;
						tbxFriOff.Enabled = false;
						tbxFriOn.BackColor = System.Drawing.SystemColors.ScrollBar;
						tbxFriOff.BackColor = System.Drawing.SystemColors.ScrollBar;			
					}
				} 
				else 
				{
					tbxFriOn.Enabled = false;
					tbxFriOff.Enabled = false;
					tbxFriOn.BackColor = System.Drawing.SystemColors.ScrollBar;
					tbxFriOff.BackColor = System.Drawing.SystemColors.ScrollBar;
				}
				// Saturday Schedule

				inEntry = myRegistry.ReadDWord(inRKey, "NoSatSch");
				if (inEntry == 1) 
				{
					chkSat.Checked = false;
				} 
				else 
				{
					chkSat.Checked = true;
				}	
				stEntry = myRegistry.ReadString(inRKey, "SatSchOn");
				if (stEntry.Length == 0) 
				{
					stEntry = "07:30";
				}
				tmp = new Time(System.Convert.ToInt16(stEntry.Substring(0, 2)), System.Convert.ToInt16(stEntry.Substring(3, 2))); 
				tbxSatOn.Time = tmp;
				stEntry = myRegistry.ReadString(inRKey, "SatSchOff");
				if (stEntry.Length == 0) 
				{
					stEntry = "22:30";
				}
				tmp = new Time(System.Convert.ToInt16(stEntry.Substring(0, 2)), System.Convert.ToInt16(stEntry.Substring(3, 2))); 
				tbxSatOff.Time = tmp;
				if (chkSat.Checked) 
				{
					if (!chkUseMonForAllDays.Checked) 
					{
						tbxSatOn.Enabled = true;
						tbxSatOff.Enabled = true;
						tbxSatOn.BackColor = System.Drawing.SystemColors.Window;
						tbxSatOff.BackColor = System.Drawing.SystemColors.Window;
					}
					else 
					{
						tbxSatOn.Enabled = false;
						tbxSatOff.Enabled = false;
						tbxSatOn.BackColor = System.Drawing.SystemColors.ScrollBar;
						tbxSatOff.BackColor = System.Drawing.SystemColors.ScrollBar;
					}
				} 
				else 
				{
					tbxSatOn.Enabled = false;
					tbxSatOff.Enabled = false;
					tbxSatOn.BackColor = System.Drawing.SystemColors.ScrollBar;
					tbxSatOff.BackColor = System.Drawing.SystemColors.ScrollBar;
				}
				// Sunday Schedule

				inEntry = myRegistry.ReadDWord(inRKey, "NoSunSch");
				if (inEntry == 1) 
				{
					chkSun.Checked = false;
				} 
				else 
				{
					chkSun.Checked = true;
				}	
				stEntry = myRegistry.ReadString(inRKey, "SunSchOn");
				if (stEntry.Length == 0) 
				{
					stEntry = "07:30";
				}
				tmp = new Time(System.Convert.ToInt16(stEntry.Substring(0, 2)), System.Convert.ToInt16(stEntry.Substring(3, 2))); 
				tbxSunOn.Time = tmp;
				stEntry = myRegistry.ReadString(inRKey, "SunSchOff");
				if (stEntry.Length == 0) 
				{
					stEntry = "22:30";
				}
				tmp = new Time(System.Convert.ToInt16(stEntry.Substring(0, 2)), System.Convert.ToInt16(stEntry.Substring(3, 2))); 
				tbxSunOff.Time = tmp;
				if (chkSun.Checked) 
				{
					if (!chkUseMonForAllDays.Checked) 
					{
						tbxSunOn.Enabled = true;
						tbxSunOff.Enabled = true;
						tbxSunOn.BackColor = System.Drawing.SystemColors.Window;
						tbxSunOff.BackColor = System.Drawing.SystemColors.Window;
					}
					else 
					{
						tbxSunOn.Enabled = false;
						tbxSunOff.Enabled = false;
						tbxSunOn.BackColor = System.Drawing.SystemColors.ScrollBar;
						tbxSunOff.BackColor = System.Drawing.SystemColors.ScrollBar;
					}
				} 
				else 
				{
					tbxSunOn.Enabled = false;
					tbxSunOff.Enabled = false;
					tbxSunOn.BackColor = System.Drawing.SystemColors.ScrollBar;
					tbxSunOff.BackColor = System.Drawing.SystemColors.ScrollBar;
				}
				
				// Phone off until
				inEntry = myRegistry.ReadDWord(inRKey, "PhoneOff");
				// A value of 1 means a timed switch-off is in effect, and the stored until time is
				// shown as it is. Any other value clears both entries and marks the schedule as
				// updating.
				if (inEntry == 1) 
				{						
					// myPhoneOffXMins stores this value as the time, a space and the short date,
					// so this label shows the date as well.
					stEntry = myRegistry.ReadString(inRKey, "PhoneOffUntil");
					lblSchedule.Text = "Schedule: On at " + stEntry;
				} 
				else 
				{
					myPhoneOffUntilCancel();					
				}
				// Bluetooth options
				inBluetoothSchedule = myRegistry.ReadDWord(inRKey, "BluetoothSchedule");
				// The raw value is kept in the field inBluetoothSchedule. Only a value of 1
				// enables the two Bluetooth mode radio buttons.
				if (inBluetoothSchedule == 1) 
				{					
					chkBluetoothScheduleOn.Checked = true;
					radBluetoothOn.Enabled = true;
					radBluetoothDiscoverable.Enabled = true;
				} 
				else 
				{
					chkBluetoothScheduleOn.Checked = false;
					radBluetoothOn.Enabled = false;
					radBluetoothDiscoverable.Enabled = false;
				}
				inEntry = myRegistry.ReadDWord(inRKey, "BluetoothMode");
				// Only the Discoverable value selects that radio button. Any other stored mode
				// selects On, the same test myPhoneOn uses when it restores Bluetooth.
				if (inEntry == (int)RadioMode.Discoverable) 
				{					
					radBluetoothOn.Checked = false;
					radBluetoothDiscoverable.Checked = true;					
				} 
				else 
				{
					radBluetoothOn.Checked = true;
					radBluetoothDiscoverable.Checked = false;
				}
				
				// free
				inFree = myRegistry.ReadDWord(inRKey, "Free");
				// inFree, inTentative and inOutOfOffice keep their raw registry values in fields,
				// and in each case only a value of 1 ticks the box.
				if (inFree == 1) 
				{					
					chkFree.Checked = true;		
				} 
				else 
				{
					chkFree.Checked = false;
				}
				// tentative
				inTentative = myRegistry.ReadDWord(inRKey, "Tentative");
				if (inTentative == 1) 
				{					
					chkTentative.Checked = true;		
				} 
				else 
				{
					chkTentative.Checked = false;
				}
				// busy
				inDoNotBusy = myRegistry.ReadDWord(inRKey, "DoNotBusy");
				// DoNotBusy is inverted: 1 unticks chkBusy.
				if (inDoNotBusy == 1) 
				{					
					chkBusy.Checked = false;		
				} 
				else 
				{
					chkBusy.Checked = true;	
				}
				// out of office
				inOutOfOffice = myRegistry.ReadDWord(inRKey, "OutOfOffice");
				if (inOutOfOffice == 1) 
				{					
					chkOutOfOffice.Checked = true;		
				} 
				else 
				{
					chkOutOfOffice.Checked = false;
				}
										
				// screen off
				inEntry = myRegistry.ReadDWord(inRKey, "DoNotScreenOff");
				// DoNotScreenOff is inverted in the same way: 1 unticks chkScreenOff.
				if (inEntry == 1) 
				{
					chkScreenOff.Checked = false;
				} 
				else 
				{
					chkScreenOff.Checked = true;
				}									
				// audio disabled
				inEntry = myRegistry.ReadDWord(inRKey, "DisableAudio");
				if (inEntry == 1) 
				{					
					chkDisableAudio.Checked = true;		
				} 
				else 
				{
					chkDisableAudio.Checked = false;
				}
				// Allow close menu
				inEntry = myRegistry.ReadDWord(inRKey, "AllowClose");
				if (inEntry == 1) 
				{					
					chkAllowClose.Checked = true;		
				} 
				else 
				{
					chkAllowClose.Checked = false;
				}
				// Minimize allowed
				inNoMinimize = myRegistry.ReadDWord(inRKey, "NoMinimize");
				// NoMinimize is inverted and also kept in the field inNoMinimize.
				if (inNoMinimize == 1) 
				{	
					chkMinimize.Checked = false;
				} 
				else 
				{
					chkMinimize.Checked = true;
				}
				
				myRegistry.CloseKey(inRKey);
			} 
		}
		// functions to control application

		// Phone On
		void myPhoneOn()
		{
			// Runs on the worker thread started by myPhoneOnThread, or as the second step of
			// myPhoneOffOn. It switches the radio to full power, unlocks the SIM with any stored
			// PIN, and registers on the network. It then restores the Bluetooth mode, recalculates
			// the wake-up, and reinitialises TAPI.
			uint inRKey=0;
			
			// turn phone on
			
			OpenNETCF.Tapi.LINEEQUIPSTATE eqstate = 0;
			OpenNETCF.Tapi.LINERADIOSUPPORT radiosupport;
			// The equipment state is compared by its enum name. When myLine is null, the query is
			// skipped and eqstate keeps its starting value of 0.
			if (myLine != null)
			{
				OpenNETCF.Tapi.NativeTapi.lineGetEquipmentState(myLine.hLine,
					out eqstate, out radiosupport);
			}

			if (eqstate.ToString() != "FULL" ) 
			{
				string stPIN = "";

				inRKey = myRegistry.OpenKey("HKLM", stAppKey);
				if (inRKey != 0) 
				{
					// The PIN is stored in a form that myRegistration.UnHash turns back into text,
					// and the result is trimmed. If it is empty, the SIM unlock step below is
					// skipped.
					string stEntry = myRegistry.ReadString(inRKey, "PIN");
					stPIN = myRegistration.UnHash(stEntry).Trim();
					myRegistry.CloseKey(inRKey);
				}

				
				try 
				{
					// The steps run in this order: radio to full power, then SIM unlock, then
					// network registration. Each TAPI call sits in an empty catch, so a failure at
					// one step does not stop the next.
					NativeTapi.lineSetEquipmentState(myLine.hLine, LINEEQUIPSTATE.FULL);
				} 
				catch 
				{
				}
				if (stPIN.Length !=0)
				{				 
					try 
					{				
						IntPtr sphSim;
						// SimInitialize returns the handle that SimUnlockPhone uses and
						// SimDeinitialize releases. The new PIN argument is passed as empty.
						SimInitialize(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out sphSim);
						SimUnlockPhone(sphSim, stPIN, "");
						SimDeinitialize (sphSim);
					} 
					catch 
					{
					}
				}	
				try 
				{
					NativeTapi.lineRegister(myLine.hLine, LINEREGMODE.AUTOMATIC, "", LINEOPFORMAT.NONE);
				} 
				catch 
				{
				}
			}

			// turn bluetooth to previous state
			
			inRKey = myRegistry.OpenKey("HKLM", stAppKey);
			if (inRKey != 0) 
			{
				int inBluetoothPhoneOn;
				inBluetoothPhoneOn = myRegistry.ReadDWord(inRKey, "BluetoothSchedule");
				// Convert.ToBoolean treats any nonzero value as true, so any nonzero
				// BluetoothSchedule restores Bluetooth. Discoverable is used only when
				// BluetoothMode equals that enum value, and Connectable otherwise.
				if (System.Convert.ToBoolean(inBluetoothPhoneOn)) 
				{
					int inBluetoothMode;
					inBluetoothMode = myRegistry.ReadDWord(inRKey, "BluetoothMode");
					if (inBluetoothMode == (int)RadioMode.Discoverable) 
					{
						BthSetMode(RadioMode.Discoverable);
					} 
					else 
					{
						BthSetMode(RadioMode.Connectable);
					}
				}
				myRegistry.CloseKey(inRKey);
			}
			
			// The wake-up is recalculated and TAPI is reinitialised after the radio change. The
			// form is updated through Invoke because this code runs off the UI thread.
			mySetWakeUp();
			myInitialiseTAPI();
			if (boLicensed) 
			{
				Invoke(new System.EventHandler(myControlsPhoneOn));
			}
			if (boMinAfter) 
			{
				Invoke(new System.EventHandler(myMinimizer));
			}
			// boMinAfter is cleared so that a later action does not minimise on its own.
			// boThreadRunning is cleared last, which lets the Bluetooth handlers act again.
			boMinAfter = false;
			boThreadRunning = false;
		}
		// Phone Off
		void myPhoneOff()
		{
			// boTurnPhoneOff is cleared before the radio is touched.
			boTurnPhoneOff = false;
			// turn phone off			
			OpenNETCF.Tapi.LINEEQUIPSTATE eqstate = 0;
			OpenNETCF.Tapi.LINERADIOSUPPORT radiosupport;
			if (myLine != null)
			{
				OpenNETCF.Tapi.NativeTapi.lineGetEquipmentState(myLine.hLine,
					out eqstate, out radiosupport);
			}

			// MINIMUM is requested only when the line does not already report it. As in myPhoneOn,
			// a null myLine makes the call throw, and the empty catch drops the exception.
			if (eqstate.ToString() != "MINIMUM" ) 
			{
				try 
				{
					NativeTapi.lineSetEquipmentState(myLine.hLine, LINEEQUIPSTATE.MINIMUM);
				} 
				catch 
				{
				}
			}
			// turn Bluetooth off
			uint inRKey = myRegistry.OpenKey("HKLM", stAppKey);
			if (inRKey != 0) 
			{
				int inBluetoothPhoneOff = myRegistry.ReadDWord(inRKey, "BluetoothSchedule");
				// Bluetooth is powered off with the phone only when BluetoothSchedule is nonzero.
				// myPhoneOn restores it under the same condition.
				if (System.Convert.ToBoolean(inBluetoothPhoneOff)) 
				{					
					BthSetMode(RadioMode.PowerOff);
				}
				myRegistry.CloseKey(inRKey);
			}

			// This tail matches myPhoneOn: wake-up, TAPI, the form update through Invoke, optional
			// minimising, and then the two flags are cleared.
			mySetWakeUp();
			myInitialiseTAPI();
			if (boLicensed) 
			{
				Invoke(new System.EventHandler(myControlsPhoneOff));
			}
			if (boMinAfter) 
			{
				Invoke(new System.EventHandler(myMinimizer));
			}
			boMinAfter = false;
			boThreadRunning = false;
		}

		/// <summary>
		/// Off and on run one after the other on the same worker thread. myPhoneOff already clears
		/// boMinAfter, so minimising happens once, after the off step, and not again after the on
		/// step. It also clears boThreadRunning, which is set again for the on step.
		/// </summary>
		void myPhoneOffOn()
		{
			myPhoneOff();
			boThreadRunning = true;
			myPhoneOn();
		}
		/// <summary>
		/// The flag is set and the controls are disabled on the calling thread before the worker
		/// starts. This way the Bluetooth handlers already see the flag while the worker runs.
		/// </summary>
		void myPhoneOnThread()
		{	
			boThreadRunning = true;
			myDisableControls();
			Thread myThread = new Thread(new ThreadStart(myPhoneOn));
			myThread.Start();
		}
		// thread used when phone turned off
		void myPhoneOffThread()
		{
			// This is the same pattern with myPhoneOff as the worker. myPhoneOffXMins uses it to
			// switch the phone off at once.
			boThreadRunning = true;
			myDisableControls();
			Thread myThread = new Thread(new ThreadStart(myPhoneOff));
			myThread.Start();
		}	
		// thread used when phone turned off then on again
		void myPhoneOffOnThread()
		{
			// This is the same pattern with myPhoneOffOn as the worker, so off and on run in
			// sequence on a single thread.
			boThreadRunning = true;
			myDisableControls();
			Thread myThread = new Thread(new ThreadStart(myPhoneOffOn));
			myThread.Start();
		}
		void myPhoneOffUntilCancel()
		{
			// Clears the timed switch-off. PhoneOff is written from the character with code 0
			// under type REG_DWORD, and PhoneOffUntil is emptied. The label changes only if the
			// key opened. myLoadRegistry calls this while it still holds its own handle, so this
			// opens a second one.
			uint inRKey = 0 ;
			inRKey = myRegistry.OpenKey("HKLM", stAppKey);
			if (inRKey != 0) 
			{
				myRegistry.WriteString(inRKey, "PhoneOff", "REG_DWORD", Convert.ToString(Convert.ToChar(0)));
				myRegistry.WriteString(inRKey, "PhoneOffUntil", "REG_SZ", "");
				myRegistry.CloseKey(inRKey);
				lblSchedule.Text = "Schedule: Updating...";
			}
		}
		/// <summary>
		/// Turns the phone off now and stores, under PhoneOffUntil, the local clock time inMins
		/// minutes ahead as "HH:MM" followed by a space and its short date, so a period that runs
		/// past midnight keeps its day. At 23:50 with inMins 30 the value starts "00:20".
		/// </summary>
		void myPhoneOffXMins(int inMins)
		{

			uint inRKey = 0 ;
			inRKey = myRegistry.OpenKey("HKLM", stAppKey);
			if (inRKey != 0) 
			{
				//	set registry phone off and phone on at time
				myPhoneOffThread();
				myRegistry.WriteString(inRKey, "PhoneOff", "REG_DWORD", Convert.ToString(Convert.ToChar(1)));
				string stHr, stMin, stTime;
				DateTime mDT = DateTime.Now;
				mDT = mDT.AddMinutes(inMins);
				stHr = mDT.Hour.ToString();
				// Hour and minute are padded to two digits, so 7:05 becomes "07:05". This matches
				// the fixed positions that myLoadRegistry parses for its schedule times.
				if (stHr.Length < 2) stHr = "0" + stHr;
				stMin = mDT.Minute.ToString();
				if (stMin.Length < 2) stMin = "0" + stMin;
				stTime = stHr + ":" + stMin;
				// ToShortDateString follows the device's current culture, so the date part has no
				// fixed layout.
				myRegistry.WriteString(inRKey, "PhoneOffUntil", "REG_SZ", stTime + " " + mDT.ToShortDateString());
				myRegistry.CloseKey(inRKey);
				lblSchedule.Text = "Schedule: On at " + stTime;
			}
			// mySetWakeUp runs even when the key did not open and nothing was written.
			mySetWakeUp();
		}		
		void myBluetoothOn()
		{
			// The label is set before the mode call and blanked if BthSetMode throws. This means
			// the label shows the mode only when the call did not fail. The radio button decides
			// between Discoverable and Connectable.
			if (!boThreadRunning && boLicensed) 
			{
				if (radBluetoothDiscoverable.Checked) 
				{
					try 
					{
						lblBluetooth.Text = "Bluetooth: On (Discoverable)";
						BthSetMode(RadioMode.Discoverable);
					} 
					catch 
					{
						lblBluetooth.Text = "";
					}
				} 
				else 
				{
					try 
					{
						lblBluetooth.Text = "Bluetooth: On (Connectable)";
						BthSetMode(RadioMode.Connectable);
					} 
					catch 
					{
						lblBluetooth.Text = "";
					}
				}
			}
		}
		/// <summary>
		/// Works like myBluetoothOn but always uses Connectable, under the same thread and licence
		/// check.
		/// </summary>
		void myBluetoothConnectable()
		{
			// default Bluetooth mode
			if (!boThreadRunning && boLicensed) 
			{
				try 
				{
					lblBluetooth.Text = "Bluetooth: On (Connectable)";
					BthSetMode(RadioMode.Connectable);
				} 
				catch 
				{
					lblBluetooth.Text = "";
				}
			}
		}
		/// <summary>
		/// Works like myBluetoothOn but always uses Discoverable.
		/// </summary>
		void myBluetoothDiscoverable()
		{
			// alternative Bluetooth mode
			if (!boThreadRunning && boLicensed) 
			{
				try 
				{
					lblBluetooth.Text = "Bluetooth: On (Discoverable)";
					BthSetMode(RadioMode.Discoverable);
				} 
				catch 
				{
					lblBluetooth.Text = "";
				}
			}
		}

		void myBluetoothOff()
		{
			// Powers Bluetooth off under the same conditions. The label is blanked if the call
			// throws.
			if (!boThreadRunning && boLicensed) 
			{
				try 
				{
					lblBluetooth.Text = "Bluetooth: Off";
					BthSetMode(RadioMode.PowerOff);
				} 
				catch 
				{
					lblBluetooth.Text = "";
				}
			}
		}
		void myEnableMinimize()
		{
			
			// Reads the first line of mPhoneSchedule.lnk in the startup folder. If that line does
			// not end in "m", the file is rewritten as: text length, "#", the running assembly's
			// full path in quotes, a space, and "m". For example, a quoted path of 20 characters
			// gives 22 characters after "#", so the file starts "22#". Any failure, such as a
			// missing shortcut or an empty file, leaves the file unchanged.
			try 
			{
				StringBuilder sb = new StringBuilder();
				// The folder is the one SHGetSpecialFolderPath returns for CSIDL_STARTUP. The shortcut
				// name must match the one myDisableMinimize edits.
				SHGetSpecialFolderPath(0, sb, CSIDL_STARTUP, 0);		
				string stFileName = sb.ToString() + "\\mPhoneSchedule.lnk";		
				StreamReader sR = null;
				sR = new StreamReader(stFileName);
				string stContents;
				stContents = sR.ReadLine();
				sR.Close();
				// Checking the ending makes repeated calls leave an already marked shortcut alone.
				if (!stContents.EndsWith("m")) 
				{					
					stContents = "\"" + Path.GetFullPath(Assembly.GetExecutingAssembly().Location) + "\"" + " " + "m";
					stContents = Convert.ToString(stContents.Length) + "#" + stContents;
					// The old file is deleted and a new one is written without overwriting in
					// place, so no old text can remain.
					File.Delete(stFileName);									
					StreamWriter sw;
					sw = new StreamWriter(stFileName, false);
					sw.Write(stContents);
					sw.Close();
				}
			} 
			catch 
			{
				// do nothing
			}
		}

		/// <summary>
		/// This is the reverse of myEnableMinimize. A shortcut ending in "m" is rewritten to hold
		/// just the length, "#" and the quoted path, which drops the trailing " m". For example, a
		/// quoted path of 20 characters gives "20#" followed by the path. Any failure is ignored.
		/// </summary>
		void myDisableMinimize()
		{
			try 
			{
				StringBuilder sb = new StringBuilder();
				SHGetSpecialFolderPath(0, sb, CSIDL_STARTUP, 0);		
				string stFileName = sb.ToString() + "\\mPhoneSchedule.lnk";
				StreamReader sR = null;
				sR = new StreamReader(stFileName);
				string stContents;
				stContents = sR.ReadLine();
				sR.Close();
				if (stContents.EndsWith("m")) 
				{
					stContents = "\"" + Path.GetFullPath(Assembly.GetExecutingAssembly().Location) + "\"";
					stContents = Convert.ToString(stContents.Length) + "#" + stContents;
					File.Delete(stFileName);									
					StreamWriter sw;
					sw = new StreamWriter(stFileName, false);
					sw.Write(stContents);
					sw.Close();
				}
			} 
			catch 
			{
				// do nothing
			}
		}
		// if Monday schedule overides all

		private void chkUseMonForAllDays_CheckStateChanged(object sender, System.EventArgs e)
		{
			// When ticked, Tuesday to Sunday take Monday's tick and times, and their check boxes
			// and time boxes are locked and greyed. When unticked, the six days are unticked and
			// their check boxes are enabled again, but their time boxes keep their disabled state
			// and grey colour.
			if (chkUseMonForAllDays.Checked) 
			{
				chkTue.Checked = chkMon.Checked;
				chkWed.Checked = chkMon.Checked;
				chkThu.Checked = chkMon.Checked;
				chkFri.Checked = chkMon.Checked;
				chkSat.Checked = chkMon.Checked;
				chkSun.Checked = chkMon.Checked;
				chkTue.Enabled = false;
				chkWed.Enabled = false;
				chkThu.Enabled = false;
				chkFri.Enabled = false;
				chkSat.Enabled = false;
				chkSun.Enabled = false;
				tbxTueOn.Enabled = false;
				tbxWedOn.Enabled = false;
				tbxThuOn.Enabled = false;
				tbxFriOn.Enabled = false;
				tbxSatOn.Enabled = false;
				tbxSunOn.Enabled = false;
				tbxTueOff.Enabled = false;
				tbxWedOff.Enabled = false;
				tbxThuOff.Enabled = false;
				tbxFriOff.Enabled = false;
				tbxSatOff.Enabled = false;
				tbxSunOff.Enabled = false;
				tbxTueOn.BackColor = System.Drawing.SystemColors.ScrollBar;
				tbxWedOn.BackColor = System.Drawing.SystemColors.ScrollBar;
				tbxThuOn.BackColor = System.Drawing.SystemColors.ScrollBar;
				tbxFriOn.BackColor = System.Drawing.SystemColors.ScrollBar;
				tbxSatOn.BackColor = System.Drawing.SystemColors.ScrollBar;
				tbxSunOn.BackColor = System.Drawing.SystemColors.ScrollBar;
				tbxTueOff.BackColor = System.Drawing.SystemColors.ScrollBar;
				tbxWedOff.BackColor = System.Drawing.SystemColors.ScrollBar;
				tbxThuOff.BackColor = System.Drawing.SystemColors.ScrollBar;
				tbxFriOff.BackColor = System.Drawing.SystemColors.ScrollBar;
				tbxSatOff.BackColor = System.Drawing.SystemColors.ScrollBar;
				tbxSunOff.BackColor = System.Drawing.SystemColors.ScrollBar;
				// The times are copied only at this moment. Later edits to Monday's boxes are not
				// carried over here.
				tbxTueOn.Time = tbxMonOn.Time;
				tbxWedOn.Time = tbxMonOn.Time;
				tbxThuOn.Time = tbxMonOn.Time;
				tbxFriOn.Time = tbxMonOn.Time;
				tbxSatOn.Time = tbxMonOn.Time;
				tbxSunOn.Time = tbxMonOn.Time;
				tbxTueOff.Time = tbxMonOff.Time;
				tbxWedOff.Time = tbxMonOff.Time;
				tbxThuOff.Time = tbxMonOff.Time;
				tbxFriOff.Time = tbxMonOff.Time;
				tbxSatOff.Time = tbxMonOff.Time;
				tbxSunOff.Time = tbxMonOff.Time;
			} 
			else 
			{
				chkTue.Checked = false;
				chkWed.Checked = false;
				chkThu.Checked = false;
				chkFri.Checked = false;
				chkSat.Checked = false;
				chkSun.Checked = false;
				chkTue.Enabled = true;
				chkWed.Enabled = true;
				chkThu.Enabled = true;
				chkFri.Enabled = true;
				chkSat.Enabled = true;
				chkSun.Enabled = true;
			}
			uint inRKey;
			inRKey = myRegistry.OpenKey("HKLM", stAppKey);
			if (inRKey != 0) 
			{
				// The stored flag is the inverse of the box: character code 0 when ticked and 1
				// when unticked. This matches myLoadRegistry, where 1 means each day uses its own
				// times.
				if (chkUseMonForAllDays.Checked) 
				{
					string stDNUMForAll = Convert.ToString(Convert.ToChar(0));
					myRegistry.WriteString(inRKey, "DoNotUseMonForAll", "REG_DWORD", stDNUMForAll);
				} 
				else 
				{
					string stDNUMForAll = Convert.ToString(Convert.ToChar(1));
					myRegistry.WriteString(inRKey, "DoNotUseMonForAll", "REG_DWORD",stDNUMForAll);
				}
				myRegistry.CloseKey(inRKey);
			}
			mySetWakeUp(); // if days used changed will need another wakeup
		}
		// end of schedule changes

	}
}
