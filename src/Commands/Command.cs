/*
 * Wraps the device's HTTP control interface in typed Set and Get methods. Each builds a
 * CommandParam of function, command or device, and value keys, sends it through HttpIf.Execute to
 * one CGI endpoint, and turns the reply strings into a Result plus ref outputs. Set calls succeed
 * when Execute returns OK and the reply is null or non-empty; Get calls need a fixed reply count,
 * parse it, then enum-check or range-check it. The isRunning flag links streaming to the pluggable
 * RunDelegate and StopDelegate: Run and Stop drive it directly, and the HttpIf before and after
 * hooks stop streaming around Set commands that change the image layout and restart it afterwards.
 * Mode and data-type changes, whether set or read back, are announced through events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Globalization;

using TOF_Simulator.HttpInterface;

namespace TOF_Simulator.Commands
{
    /// <summary>
    /// Every command goes through the single HttpIf built in the constructor, and all results are
    /// Result codes, not exceptions. The exceptions that can escape are from the RtpPort setter,
    /// from StopDelegate, and from a null ipaddr given to SetMultipathIpaddr.
    /// </summary>
    public class Command:IDisposable
    {
        /// <summary>
        /// Assigned once in the constructor and not replaced anywhere in this class. IPAddress
        /// reads and writes its Host, and its BeforeExecute and AfterExecute hooks are bound to
        /// this instance, so every Execute call made here passes through both handlers.
        /// </summary>
        private HttpIf _httpIf;

        /// <summary>
        /// Set by Run from InnerRun's result and cleared by Stop and by any HTTP request whose
        /// result is not OK. AfterExecute reads it to decide whether to restart streaming after a
        /// layout-changing Set, so it has to stay true across the stop done in BeforeExecute.
        /// </summary>
        private bool isRunning;
        /// <summary>
        /// Only written through the RtpPort setter, which keeps it within 0..0xffff, so the ushort
        /// cast in InnerRun passes the value through unchanged.
        /// </summary>
        private int rtpPort;

        /// <summary>
        /// Both hooks are optional public fields. When RunDelegate is null, InnerRun reports OK
        /// without starting anything, so Run still marks the object as running. When StopDelegate
        /// is null, stopping only clears the flag. They can be swapped at any time, including
        /// between the automatic stop and restart around a Set.
        /// </summary>
        public RtspRunDelegate RunDelegate;
        public RtspStopDelegate StopDelegate;

        /// <summary>
        /// Eighteen device entries give the address width, data width and which of set, get and
        /// reset each device accepts. SetRegister, GetRegister and ResetDevice check the matching
        /// flag first and return ArgumentError without any HTTP traffic when it is false. For
        /// example, EEPROM allows only get, LDD1 to LDD8 allow only set, FPGA allows all three, and
        /// LDD and ALL allow only reset.
        /// </summary>
        private static readonly RegisterInfo[] registerInfo = new RegisterInfo[18]{
            new RegisterInfo{Name="AFE", AddressSize = DataSize._WORD, DataSize = DataSize._WORD, EnabledSetCommand = true, EnabledGetCommand=false,EnabledResetCommand=true},
            new RegisterInfo{Name="FPGA", AddressSize = DataSize._BYTE, DataSize = DataSize._WORD, EnabledSetCommand = true,EnabledGetCommand=true,EnabledResetCommand=true},
            new RegisterInfo{Name="LDD1", AddressSize = DataSize._BYTE, DataSize = DataSize._BYTE, EnabledSetCommand = true,EnabledGetCommand=false,EnabledResetCommand=false},
            new RegisterInfo{Name="LDD2", AddressSize = DataSize._BYTE, DataSize = DataSize._BYTE, EnabledSetCommand = true,EnabledGetCommand=false,EnabledResetCommand=false},
            new RegisterInfo{Name="LDD3", AddressSize = DataSize._BYTE, DataSize = DataSize._BYTE, EnabledSetCommand = true,EnabledGetCommand=false,EnabledResetCommand=false},
            new RegisterInfo{Name="LDD4", AddressSize = DataSize._BYTE, DataSize = DataSize._BYTE, EnabledSetCommand = true,EnabledGetCommand=false,EnabledResetCommand=false},
            new RegisterInfo{Name="LDD5", AddressSize = DataSize._BYTE, DataSize = DataSize._BYTE, EnabledSetCommand = true,EnabledGetCommand=false,EnabledResetCommand=false},
            new RegisterInfo{Name="LDD6", AddressSize = DataSize._BYTE, DataSize = DataSize._BYTE, EnabledSetCommand = true,EnabledGetCommand=false,EnabledResetCommand=false},
            new RegisterInfo{Name="LDD7", AddressSize = DataSize._BYTE, DataSize = DataSize._BYTE, EnabledSetCommand = true,EnabledGetCommand=false,EnabledResetCommand=false},
            new RegisterInfo{Name="LDD8", AddressSize = DataSize._BYTE, DataSize = DataSize._BYTE, EnabledSetCommand = true,EnabledGetCommand=false,EnabledResetCommand=false},
            new RegisterInfo{Name="EEPROM", AddressSize = DataSize._WORD, DataSize = DataSize._BYTE, EnabledSetCommand = false,EnabledGetCommand=true,EnabledResetCommand=false},
            new RegisterInfo{Name="TEMP1", AddressSize = DataSize._BYTE, DataSize = DataSize._WORD, EnabledSetCommand = true,EnabledGetCommand=true,EnabledResetCommand=false},
            new RegisterInfo{Name="TEMP2", AddressSize = DataSize._BYTE, DataSize = DataSize._WORD, EnabledSetCommand = true,EnabledGetCommand=true,EnabledResetCommand=false},
            new RegisterInfo{Name="TEMP3", AddressSize = DataSize._BYTE, DataSize = DataSize._WORD, EnabledSetCommand = true,EnabledGetCommand=true,EnabledResetCommand=false},
            new RegisterInfo{Name="ACCEL_GYRO", AddressSize = DataSize._BYTE, DataSize = DataSize._BYTE, EnabledSetCommand = true,EnabledGetCommand=true,EnabledResetCommand=false},
            new RegisterInfo{Name="MAGNETIC", AddressSize = DataSize._BYTE, DataSize = DataSize._BYTE, EnabledSetCommand = true,EnabledGetCommand=true,EnabledResetCommand=false},
            new RegisterInfo{Name="LDD", AddressSize = DataSize._BYTE, DataSize = DataSize._BYTE, EnabledSetCommand = false,EnabledGetCommand=false,EnabledResetCommand=true},
            new RegisterInfo{Name="ALL", AddressSize = DataSize._WORD, DataSize = DataSize._WORD, EnabledSetCommand = false,EnabledGetCommand=false,EnabledResetCommand=true},
        };

        /// <summary>
        /// チャネル切り替わりイベントハンドラ
        /// </summary>
        public event ChangedDataType1EventHandler ChangedDataType1;
        /// <summary>
        /// チャネル切り替わりイベント発火メソッド
        /// </summary>
        /// <param name="type"></param>
        protected void OnChangedDataType1Event(DataType type)
        {
            // The argument object is built even when nobody is subscribed. SetDataType1 raises
            // this after a successful send, and GetDataType1 raises it after a valid read.
            // Handlers run synchronously on the caller's thread, so a slow handler delays the
            // command method's return.
            ChangedDataType1EventArgs e = new ChangedDataType1EventArgs(type);

            // The null check is required because invoking an event field with no subscribers would
            // throw NullReferenceException.
            if (ChangedDataType1 != null)
            {
                ChangedDataType1(this, e);
            }
        }
        /// <summary>
        /// チャネル切り替わりイベントハンドラ
        /// </summary>
        public event ChangedDataType2EventHandler ChangedDataType2;
        /// <summary>
        /// チャネル切り替わりイベント発火メソッド
        /// </summary>
        /// <param name="type"></param>
        protected void OnChangedDataType2Event(DataType type)
        {
            // Raised by SetDataType2 after the device accepts the new type and by GetDataType2
            // after a reply passes the enum check. It is the only channel by which listeners learn
            // the second output's data type.
            ChangedDataType2EventArgs e = new ChangedDataType2EventArgs(type);

            if (ChangedDataType2 != null)
            {
                ChangedDataType2(this, e);
            }
        }
        /// <summary>
        /// 輝度画像切り替わりイベントハンドラ
        /// </summary>
        public event ChangedDistanceModeEventHandler ChangedDistanceMode;
        /// <summary>
        /// 輝度画像切り替わりイベント発火メソッド
        /// </summary>
        /// <param name="mode"></param>
        protected void OnChangedDistanceModeEvent(DistanceMode mode)
        {
            // Raised from two places: SetDistanceMode after the send succeeds, and GetDistanceMode
            // after every valid read. Because of the second, a read with no change still notifies
            // subscribers.
            ChangedDistanceModeEventArgs e = new ChangedDistanceModeEventArgs(mode);

            if (ChangedDistanceMode != null)
            {
                ChangedDistanceMode(this, e);
            }
        }


        /// <summary>
        /// チャネル数切り替わりイベントハンドラ
        /// </summary>
        public event ChangedOutputModeEventHandler ChangedOutputMode;
        /// <summary>
        /// チャネル数切り替わりイベント発火メソッド
        /// </summary>
        /// <param name="mode"></param>
        protected void OnChangedOutputModeEvent(OutputMode mode)
        {
            // Raised by SetOutputMode after acceptance and by GetOutputMode after each valid read.
            // Subscribers see the device's value, not the requested one, when it comes from a
            // read.
            ChangedOutputModeEventArgs e = new ChangedOutputModeEventArgs(mode);

            if (ChangedOutputMode != null)
            {
                ChangedOutputMode(this, e);
            }
        }

        /// <summary>
        /// 初期化関数
        /// </summary>
        /// <param name="ipAddress"></param>
        public Command(string ipAddress)
        {
            // HttpIf must exist before the hooks are attached and before any command or IPAddress
            // access, which all use _httpIf directly. The address passed here becomes its initial
            // Host.
            _httpIf = new HttpIf(ipAddress);
            // Stops streaming ahead of Set requests for the six layout-changing commands listed in
            // _httpIf_BeforeExecute; every command method in this class triggers it.
            _httpIf.BeforeExecute += new BeforeExecuteEventHandler(_httpIf_BeforeExecute);
            // After each request, clears isRunning on failure and restarts streaming after the
            // same six Set commands while still running. Both handlers stay attached for the
            // object's lifetime.
            _httpIf.AfterExecute += new AfterExecuteEventHandler(_httpIf_AfterExecute);
        }
        /// <summary>
        /// 終端記述
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposing branch holds no statements, so Dispose changes no state here. The
            // HttpIf and its event subscriptions stay as they are after disposal.
            if (disposing)
            {
                // Release managed resources.
            }
        }
        /// <summary>
        /// 終端記述
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Part of the standard dispose pattern. No finalizer is declared in this class, so
            // suppressing finalization has no further effect.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// IPアドレス
        /// </summary>
        public string IPAddress
        {
            // Falls back to an empty string on read, and ignores writes, when no HttpIf exists.
            // Otherwise it goes straight to the HttpIf Host, so a new address takes effect on the
            // very next request and on the next InnerRun.
            get { return (_httpIf != null) ? _httpIf.Host : ""; }
            set { if (_httpIf != null) { _httpIf.Host = value; } }
        }
        /// <summary>
        /// RTPポート
        /// </summary>
        public int RtpPort
        {
            get { return rtpPort; }
            set
            {
                // Accepts 0 through 65535 inclusive. A value such as 65536 or -1 throws
                // ArgumentOutOfRangeException and leaves the previous port in place, so later
                // restarts still use the old port.
                if ((0 <= value) && (value <= 0xffff))
                {
                    this.rtpPort = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("RTP Portの値が不正です");
                }
            }
        }
        /// <summary>
        /// 実行中か
        /// </summary>
        public bool IsRunning
        {
            // Read-only from outside; only Run, Stop and AfterExecute change the flag. It can stay
            // true after a failed automatic restart, because AfterExecute ignores InnerRun's
            // result.
            get { return this.isRunning; }
        }
        public static RegisterInfo[] RegisterInformation
        {
            // Returns the static array itself rather than a copy, so replacing an element through
            // this property changes the table for every instance and for later capability checks.
            get { return registerInfo; }
        }
        /// <summary>
        /// コマンド：実行
        /// </summary>
        /// <returns></returns>
        public Result Run()
        {
            // InnerRun turns exceptions from RunDelegate into ConnectError, so any non-OK outcome,
            // including a thrown exception, leaves isRunning false. A missing delegate gives OK
            // and therefore true.
            Result ret = this.InnerRun();
            if (ret == Result.OK)
            {
                this.isRunning = true;
            }
            else
            {
                this.isRunning = false;
            }
            return ret;
        }
        /// <summary>
        /// コマンド：停止
        /// </summary>
        /// <returns></returns>
        public Result Stop()
        {
            // If StopDelegate throws, the exception propagates, isRunning keeps its old value and
            // no Result is returned. Otherwise the flag is cleared and the result is always OK.
            this.InnerStop();
            this.isRunning = false;

            return Result.OK;
        }
        /// <summary>
        /// コマンド：コマンド設定
        /// </summary>
        /// <param name="info"></param>
        /// <param name="address"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public Result SetRegister(RegisterInfo info, ushort address, ushort data)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;

            Debug.WriteLine("SetRegister called. ");
            // Checks run in order: the set flag, then the address width, then the data width. For
            // example, FPGA with address 0x100 returns ArgumentError because its addresses are
            // byte-wide, while the same address passes for AFE, whose addresses are word-wide.
            if (info.EnabledSetCommand == false)
            {
                return Result.ArgumentError;
            }

            if ((info.AddressSize == DataSize._BYTE) && (address > 0xff))
            {
                return Result.ArgumentError;
            }

            // Data width is checked on its own. LDD1 (byte data) with data 0x1FF is rejected here,
            // whereas TEMP1 (word data) with the same value is sent.
            if ((info.DataSize == DataSize._BYTE) && (data > 0xff))
            {
                return Result.ArgumentError;
            }

            // reg_control requests carry func, device, address and data, but no cmd key. The
            // BeforeExecute and AfterExecute checks therefore never match a register write as a
            // layout-changing command.
            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.device, info.Name);
            param.Add(ParameterKey.address, address);
            param.Add(ParameterKey.data, data);
            // Word-wide address and data values are tagged with the Hex4String conversion type,
            // while byte-wide ones get no tag. The tag is attached after Add, so it applies to the
            // value already stored under that key.
            if (info.AddressSize == DataSize._WORD)
            {
                param[ParameterKey.address] = ParameterConvertType.Hex4String;
            }
            if (info.DataSize == DataSize._WORD)
            {
                param[ParameterKey.data] = ParameterConvertType.Hex4String;
            }

            // Success needs Execute to return OK and the reply to be either null or non-empty; an
            // empty array becomes CommandError. Every SetXxx method in this class, plus
            // ResetDevice and Reboot, uses this same acceptance rule.
            if (this._httpIf.Execute(CgiName.reg_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：コマンドゲット
        /// </summary>
        /// <param name="info"></param>
        /// <param name="address"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public Result GetRegister(RegisterInfo info, ushort address, ref ushort data)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;

            // Only the get flag and the address width are checked before sending; data width can
            // only be checked on the reply.
            if (info.EnabledGetCommand == false)
            {
                return Result.ArgumentError;
            }

            if ((info.AddressSize == DataSize._BYTE) && (address > 0xff))
            {
                return Result.ArgumentError;
            }

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.device, info.Name);
            param.Add(ParameterKey.address, address);
            // As in SetRegister, word-wide addresses are tagged Hex4String and byte-wide ones are
            // left untagged.
            if (info.AddressSize == DataSize._WORD)
            {
                param[ParameterKey.address] = ParameterConvertType.Hex4String;
            }

            if (this._httpIf.Execute(CgiName.reg_control, param, out strArray) == HttpResult.OK)
            {
                // Exactly one reply string is required; zero strings, several strings or a null
                // reply all yield CommandError.
                if ((strArray != null) && (strArray.Length == 1))
                {
                    // The reply must start with a lowercase "0x" at position zero. A reply such as
                    // "0X1A" or a bare "1A" is rejected before any parsing.
                    if (strArray[0].IndexOf("0x") != 0)
                    {
                        return Result.CommandError;
                    }
                    // The two-character prefix is removed and the rest is parsed as hex straight
                    // into data, so "0x1A2B" gives 6699. "0x10000" overflows UInt16 and fails.
                    // Because data is passed as out, a failed parse sets the caller's variable to
                    // 0.
                    if (!UInt16.TryParse(strArray[0].Remove(0, 2), NumberStyles.HexNumber, new System.Globalization.CultureInfo("en-US"), out data))
                    {
                        return Result.CommandError;
                    }
                    // Byte-wide devices must reply with at most 0xFF. For "0x0100" from such a
                    // device the method returns CommandError, yet data already holds 256.
                    if ((info.DataSize == DataSize._BYTE) && (data > 0xff))
                    {
                        return Result.CommandError;
                    }
                    Debug.WriteLine("GetRegister called. data=" + data);
                    return Result.OK;
                }
                else
                {
                    return Result.CommandError;
                }
            }
            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：リセット
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public Result ResetDevice(RegisterInfo info)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            Debug.WriteLine("ResetDevice called. device=" + info.Name);

            // In the static table, only AFE, FPGA, LDD and ALL have the reset flag set. Any other
            // entry returns ArgumentError here.
            if (info.EnabledResetCommand == false)
            {
                return Result.ArgumentError;
            }

            // A reset sends only the device name, with no func or cmd key, and uses the
            // device_reset endpoint rather than reg_control.
            param.Add(ParameterKey.device, info.Name);

            if (this._httpIf.Execute(CgiName.device_reset, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：ダウンスケーリングモードセット
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Result SetDownScale(DownScale mode)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            Debug.WriteLine("SetDownScale called. mode=" + mode);

            // camera_control Set requests all take this shape: func Set, a command name, and a
            // value. Enum modes are sent as their integer values, so DownScale is transmitted as a
            // number rather than a name.
            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.Downscale);
            // Downscale is one of the six layout-changing commands, so this send is wrapped by a
            // streaming stop beforehand and a restart afterwards if streaming was running.
            param.Add(ParameterKey.value, (int)mode);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：ダウンスケーリングモードゲット
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Result GetDownScale(ref DownScale mode)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            int value;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.Downscale);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                // The reply is parsed into a local integer first, so mode is changed only after
                // both the parse and the enum check succeed. On any failure the caller's previous
                // value is kept.
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out value))
                    {
                        return Result.CommandError;
                    }
                    // Enum.IsDefined rejects any integer not declared in DownScale. An unknown
                    // mode from the device becomes CommandError instead of an undeclared enum
                    // value.
                    if (!Enum.IsDefined(typeof(DownScale), value))
                    {
                        return Result.CommandError;
                    }
                    mode = (DownScale)value;
                    Debug.WriteLine("GetDownScale called. mode=" + mode);
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }


        /// <summary>
        /// コマンド：露光時間モードセット
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Result SetExposureMode(ExposureMode mode)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetExposureMode called. mode=" + mode);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.ExposureMode);
            // ExposureMode is not among the layout-changing commands, so streaming continues
            // uninterrupted while this is sent.
            param.Add(ParameterKey.value, (int)mode);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：露光時間モードゲット
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Result GetExposureMode(ref ExposureMode mode)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            int value;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.ExposureMode);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                // Same pattern as GetDownScale: exactly one entry, parsed as a decimal integer
                // into a local, then checked against the declared ExposureMode values.
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out value))
                    {
                        return Result.CommandError;
                    }
                    if (!Enum.IsDefined(typeof(ExposureMode), value))
                    {
                        return Result.CommandError;
                    }
                    // The caller's mode is written only here, after validation, so failed reads
                    // leave it unchanged.
                    mode = (ExposureMode)value;
                    Debug.WriteLine("GetExposureMode called. mode=" + mode);
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：出力モードセット
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Result SetDistanceMode(DistanceMode mode)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetDistanceMode called. mode=" + mode);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.DistanceMode);
            // DistanceMode is in the layout-changing list, so streaming is stopped before this
            // request and restarted afterwards if it was running.
            param.Add(ParameterKey.value, (int)mode);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    // The event fires only when the send returned OK with an accepted reply, so
                    // listeners hear only of modes the device did not refuse.
                    OnChangedDistanceModeEvent(mode);
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：出力モードゲット
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Result GetDistanceMode(ref DistanceMode mode)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            int value;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.DistanceMode);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out value))
                    {
                        return Result.CommandError;
                    }
                    // A reply outside the declared DistanceMode values is rejected here, before
                    // the event, so listeners never receive an undeclared mode from this read.
                    if (!Enum.IsDefined(typeof(DistanceMode), value))
                    {
                        return Result.CommandError;
                    }
                    mode = (DistanceMode)value;
                    // Reading the mode also raises ChangedDistanceMode, so a plain query pushes
                    // the device's current value to listeners even when it has not changed.
                    OnChangedDistanceModeEvent(mode);
                    Debug.WriteLine("GetDistanceMode called. mode=" + mode);
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：輝度値セット
        /// </summary>
        /// <param name="strength"></param>
        /// <returns></returns>
        public Result SetLuminescenceStrength(int strength)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetLuminescenceStrength called. strength=" + strength);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.LumiStrength);
            // No range check is made before sending; the 1..8000 limit is applied only when
            // reading back, so out-of-range values rely on the device to refuse them.
            param.Add(ParameterKey.value, strength);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：輝度値ゲット
        /// </summary>
        /// <param name="strength"></param>
        /// <returns></returns>
        public Result GetLuminescenceStrength(ref int strength)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.LumiStrength);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    // TryParse writes straight into the caller's strength. A failed parse leaves
                    // it at 0, and an out-of-range reply such as "9000" leaves 9000 there even
                    // though CommandError is returned.
                    if (!int.TryParse(strArray[0], out strength))
                    {
                        return Result.CommandError;
                    }
                    // Accepts 1 through 8000 inclusive; 0 is rejected even though it parses.
                    if ((1 <= strength) && (strength <= 8000))
                    {
                        Debug.WriteLine("GetLuminescenceStrength called. strength=" + strength);
                        return Result.OK;
                    }
                    else
                    {
                        return Result.CommandError;
                    }
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：ニア距離セット
        /// </summary>
        /// <param name="dist"></param>
        /// <returns></returns>
        public Result SetNearestDistance(int dist)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetNearestDistance called. dist=" + dist);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.NearDistance);
            // The distance is sent unchecked; the 0..5000 bound applies only in
            // GetNearestDistance.
            param.Add(ParameterKey.value, dist);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：ニア距離ゲット
        /// </summary>
        /// <param name="dist"></param>
        /// <returns></returns>
        public Result GetNearestDistance(ref int dist)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.NearDistance);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    // As with the other integer getters, the parsed value lands in dist before the
                    // range check, so callers must look at the Result before trusting dist.
                    if (!int.TryParse(strArray[0], out dist))
                    {
                        return Result.CommandError;
                    }
                    // 0 and 5000 are both valid; "5001" or "-1" yields CommandError.
                    if ((0 <= dist) && (dist <= 5000))
                    {
                        Debug.WriteLine("GetNearestDistance called. dist=" + dist);
                        return Result.OK;
                    }
                    else
                    {
                        return Result.CommandError;
                    }
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：分情報除去モードセット
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Result SetNrMode(Nr mode)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetNrMode called. mode=" + mode);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.NrMode);
            // The Nr enum's integer value is sent; the setter itself does not check that the value
            // is defined.
            param.Add(ParameterKey.value, (int)mode);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：分情報除去モードゲット
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Result GetNrMode(ref Nr mode)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            int value;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.NrMode);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out value))
                    {
                        return Result.CommandError;
                    }
                    // An undeclared Nr value from the device is reported as CommandError, and mode
                    // keeps its earlier value.
                    if (!Enum.IsDefined(typeof(Nr), value))
                    {
                        return Result.CommandError;
                    }
                    mode = (Nr)value;
                    Debug.WriteLine("GetNrMode called. mode=" + mode);
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：信号量閾値セット
        /// </summary>
        /// <param name="index"></param>
        /// <param name="thresh"></param>
        /// <returns></returns>
        public Result SetSignalThresh(int index, int thresh)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            CommandName cmdname;

            Debug.WriteLine("SetSignalThresh called. enabled=" + thresh);

            param.Add(ParameterKey.func, CommandFunction.Set);

            // Index 0 selects the first threshold command; every other index, including negatives
            // such as -1 or large values such as 5, selects the second.
            if (index != 0)
            {
                cmdname = CommandName.SignalThresh2;
            }
            else
            {
                cmdname = CommandName.SignalThresh1;
            }
            param.Add(ParameterKey.cmd, cmdname);
            // The threshold is sent without a range check; GetSignalThresh enforces 0..4095 on the
            // reply.
            param.Add(ParameterKey.value, thresh);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：信号量閾値ゲット
        /// </summary>
        /// <param name="index"></param>
        /// <param name="thresh"></param>
        /// <returns></returns>
        public Result GetSignalThresh(int index, ref int thresh)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            CommandName cmdname;

            param.Add(ParameterKey.func, CommandFunction.Get);

            // Index selection mirrors SetSignalThresh, so a value written with index 3 is read
            // back with any nonzero index.
            if (index != 0)
            {
                cmdname = CommandName.SignalThresh2;
            }
            else
            {
                cmdname = CommandName.SignalThresh1;
            }
            param.Add(ParameterKey.cmd, cmdname);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out thresh))
                    {
                        return Result.CommandError;
                    }
                    // Replies from 0 through 4095 inclusive are accepted; thresh already holds the
                    // parsed value when the check fails.
                    if ((0 <= thresh) && (thresh <= 4095))
                    {
                        Debug.WriteLine("GetSignalThresh called. thresh=" + thresh);
                        return Result.OK;
                    }
                    else
                    {
                        return Result.CommandError;
                    }
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：距離オフセットセット
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public Result SetDepthOffset(int offset)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetDepthOffset called. offset=" + offset);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.DepthOffset);
            // Offsets are sent as plain integers, including negatives; nothing limits them before
            // sending.
            param.Add(ParameterKey.value, offset);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：距離オフセットゲット
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public Result GetDepthOffset(ref int offset)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.DepthOffset);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out offset))
                    {
                        return Result.CommandError;
                    }
                    // The accepted span is -32768 through 32767. A reply such as "40000" parses as
                    // an int but is rejected, and offset is left holding 40000.
                    if ((-32768 <= offset) && (offset <= 32767))
                    {
                        Debug.WriteLine("GetDepthOffset called. offset=" + offset);
                        return Result.OK;
                    }
                    else
                    {
                        return Result.CommandError;
                    }
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：距離補正傾きセット
        /// </summary>
        /// <param name="gradientx10000"></param>
        /// <returns></returns>
        public Result SetDepthGradient(int gradientx10000)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetDepthGradient called. gradient=" + gradientx10000);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.DepthGain);
            // The integer argument is forwarded unchanged under the DepthGain command name.
            param.Add(ParameterKey.value, gradientx10000);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：距離補正傾きゲット
        /// </summary>
        /// <param name="gradient"></param>
        /// <returns></returns>
        public Result GetDepthGradient(ref int gradient)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.DepthGain);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out gradient))
                    {
                        return Result.CommandError;
                    }
                    // Replies from 0 through 19999 are accepted; a negative reply or "20000"
                    // yields CommandError.
                    if ((0 <= gradient) && (gradient <= 19999))
                    {
                        Debug.WriteLine("GetDepthGradient called. gradient=" + gradient);
                        return Result.OK;
                    }
                    else
                    {
                        return Result.CommandError;
                    }
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：視野角補正値セット
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public Result SetShadingOffset(string offset)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetShadingOffset called. offset=" + offset);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.ShadingOffset);
            param.Add(ParameterKey.value, offset);
            // The caller's string goes out as text, tagged with the ToString conversion, and is
            // not checked for count or format before sending.
            param[ParameterKey.value] = ParameterConvertType.ToString;

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：視野角補正値ゲット
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public Result GetShadingOffset(ref string offset)
        {
            int i;
            CommandParam param = new CommandParam();
            String[] strArray = null;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.ShadingOffset);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                // Exactly 192 reply strings are required. Any other count gives CommandError and
                // leaves offset untouched.
                if ((strArray != null) && (strArray.Length == 192))
                {
                    for (i = 0; i < strArray.Length; i++)
                    {
                        // Entries are appended to whatever string the caller passed in, so offset
                        // needs to start empty to get just the 192 values. They are joined by
                        // commas with no trailing comma, e.g. "a,b,...,z".
                        offset += strArray.GetValue(i).ToString();
                        if (i != strArray.Length - 1)
                        {
                            offset += ",";
                        }
                    }
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：S0/S1-bgメディアノーマルモードセット
        /// </summary>
        /// <param name="enabled"></param>
        /// <returns></returns>
        public Result SetS0Median(bool enabled)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            int value;
            Debug.WriteLine("SetS0Median called. enabled=" + enabled);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.S0S1BgMedian);

            // true is sent as 1 and false as 0, cast to UInt16.
            if (enabled == false)
            {
                value = 0;
            } else {
                value = 1;
            }
            param.Add(ParameterKey.value, (UInt16)value);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：S0/S1-bgメディアノーマルモードゲット
        /// </summary>
        /// <param name="enabled"></param>
        /// <returns></returns>
        public Result GetS0Median(ref bool enabled)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            int value;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.S0S1BgMedian);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out value))
                    {
                        return Result.CommandError;
                    }
                    // Only 0 and 1 are accepted. A reply of "2" returns CommandError with enabled
                    // unchanged, since the parse went into a local.
                    if (value == 0)
                    {
                        enabled = false;
                    }
                    else if (value == 1)
                    {
                        enabled = true;
                    }
                    else
                    {
                        return Result.CommandError;
                    }
                    Debug.WriteLine("GetS0Median called. enabled=" + enabled);
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：マルチパスディレイ時間セット
        /// </summary>
        /// <param name="delay"></param>
        /// <returns></returns>
        public Result SetMultipathDelay(UInt16 delay)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetMultipathDelay called. delay=" + delay);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.MultipathDelay);
            // Because the parameter is already UInt16, the sent value is confined to 0..65535
            // without a cast, but the 1000 limit used by the getter is not applied here.
            param.Add(ParameterKey.value, delay);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：マルチパスディレイ時間ゲット
        /// </summary>
        /// <param name="delay"></param>
        /// <returns></returns>
        public Result GetMultipathDelay(ref UInt16 delay)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.MultipathDelay);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    // UInt16.TryParse rejects negatives and values above 65535. The next check
                    // narrows the accepted range to 0..1000, and delay keeps the parsed value even
                    // when that check fails.
                    if (!UInt16.TryParse(strArray[0], out delay))
                    {
                        return Result.CommandError;
                    }
                    if (delay > 1000)
                    {
                        return Result.CommandError;
                    }
                    Debug.WriteLine("GetMultipathDelay called. delay=" + delay);
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：バージョン番号ゲット
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="fpga"></param>
        /// <param name="linux"></param>
        /// <param name="root"></param>
        /// <returns></returns>
        public Result GetVersion(ref string camera, ref string fpga, ref string linux, ref string root)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            long index;
            UInt32 value;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.VersionInfo);
            // A Get that still carries a value key set to VersionType.All.
            param.Add(ParameterKey.value, VersionType.All);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                // Exactly three entries are required. Each must be "0x" followed by exactly four
                // hex digits, e.g. "0x01A3"; "0x1A3" fails the length test and "0x01G3" fails the
                // parse.
                if ((strArray != null) && (strArray.Length == 3))
                {
                    // camera is set to an empty string before validation and is not assigned
                    // again; the three entries fill fpga, linux and root.
                    camera = "";
                    for (index = 0; index < strArray.Length; index++)
                    {
                        if (strArray[index].IndexOf("0x") != 0)
                        {
                            return Result.CommandError;
                        }
                        string vers = strArray[index].Remove(0, 2);
                        if (vers.Length != 4)
                        {
                            return Result.CommandError;
                        }
                        // The parsed number serves only as a check that the four characters are
                        // hex and is then discarded.
                        if (!UInt32.TryParse(vers, NumberStyles.HexNumber, new System.Globalization.CultureInfo("en-US"), out value))
                        {
                            return Result.CommandError;
                        }
                    }
                    // The stored strings keep their "0x" prefix. They are assigned only after all
                    // three pass, so a failure part-way leaves fpga, linux and root unchanged,
                    // although camera is already cleared.
                    fpga = strArray[0];
                    linux = strArray[1];
                    root = strArray[2];

                    return Result.OK;
                }
            }

            return Result.CommandError;
        }

        /// <summary>
        /// コマンド：待機状態
        /// </summary>
        /// <param name="enabled"></param>
        /// <returns></returns>
        public Result SetStandbyMode(bool enabled)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            int value;
            Debug.WriteLine("SetStandbyMode called. enabled=" + enabled);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.StandbyMode);

            // Same 0 or 1 encoding as SetS0Median, sent as UInt16.
            if (enabled == false)
            {
                value = 0;
            }
            else
            {
                value = 1;
            }
            param.Add(ParameterKey.value, (UInt16)value);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：待機状態
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Result GetStandbyMode(ref bool mode)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            int value;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.StandbyMode);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                // At least one entry is required and any entries after the first are ignored,
                // unlike most getters here, which demand exactly one.
                if ((strArray != null) && (strArray.Length > 0))
                {
                    if (!int.TryParse(strArray[0], out value))
                    {
                        return Result.CommandError;
                    }
                    // Only 0 and 1 map to a mode; any other integer returns CommandError and
                    // leaves mode as it was.
                    if (value == 0)
                    {
                        mode = false;
                    }
                    else if (value == 1)
                    {
                        mode = true;
                    }
                    else
                    {
                        return Result.CommandError;
                    }
                    Debug.WriteLine("GetStandbyMode called. enabled=" + mode);
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：再起動
        /// </summary>
        /// <returns></returns>
        public Result Reboot()
        {
            CommandParam param = new CommandParam();
            string[] strArray;
            Debug.WriteLine("Reboot called.");


            // func and cmd are both None, so the before and after hooks take no stop or restart
            // action for this request. A failed result still clears isRunning.
            param.Add(ParameterKey.func, CommandFunction.None);
            param.Add(ParameterKey.cmd, CommandName.None);

            // The reboot endpoint is used instead of camera_control. strArray is not initialised
            // beforehand because Execute assigns it as an out parameter.
            if (this._httpIf.Execute(CgiName.reboot, param , out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：フレームレートセット
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
         public Result SetFrameRate(int value)
        {
            
            CommandParam param = new CommandParam();
            String[] strArray = null;
            Debug.WriteLine("SetFrameRate called. value=" + value);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.FrameRateParam);
            // The ushort cast wraps in the default unchecked context, so -1 is sent as 65535 and
            // 70000 as 4464. There is no range check on this side.
            param.Add(ParameterKey.value, (ushort)value);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：フレームレートゲット
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public Result GetFrameRate(ref int value)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.FrameRateParam);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out value))
                    {
                        return Result.CommandError;
                    }
                    // Accepts 0 through 32 inclusive; "33" is CommandError with value left holding
                    // 33.
                    if ((0 <= value) && (value <= 32))
                    {
                        Debug.WriteLine("GetFrameRate called. value=" + value);
                        return Result.OK;
                    }
                    else
                    {
                        return Result.CommandError;
                    }
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：Vゲインセット
        /// </summary>
        /// <param name="vgain"></param>
        /// <returns></returns>
        public Result SetVGain(int vgain)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetVGain called. vgain=" + vgain);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.VGain);
            // The UInt16 cast wraps the same way as in SetFrameRate, e.g. -1 becomes 65535; only
            // the getter applies the 0..15 bound.
            param.Add(ParameterKey.value, (UInt16)vgain);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：Vゲインゲット
        /// </summary>
        /// <param name="vgain"></param>
        /// <returns></returns>
        public Result GetVGain(ref int vgain)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.VGain);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out vgain))
                    {
                        return Result.CommandError;
                    }
                    // Valid gains are 0 through 15 inclusive.
                    if ((0 <= vgain) && (vgain <= 15))
                    {
                        Debug.WriteLine("GetVGain called. vgain=" + vgain);
                        return Result.OK;
                    }
                    else
                    {
                        return Result.CommandError;
                    }
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：ステータスゲット
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public Result GetStatus(ref byte status)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.Status);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    // byte.TryParse limits the status to 0..255, so "256" or "-1" returns
                    // CommandError. On failure status is set to 0 because it is passed as out.
                    if (!byte.TryParse(strArray[0], out status))
                    {
                        return Result.CommandError;
                    }
                    Debug.WriteLine("GetStatus called. status=" + status);
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：マルチパス通信ipアドレスセット
        /// </summary>
        /// <param name="ipaddr"></param>
        /// <returns></returns>
        public Result SetMultipathIpaddr(string ipaddr)

        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            int i;
            string[] splitStr;
            string joined = null;
            Debug.WriteLine("SetMultipathIpaddr called. ipaddr=" + ipaddr);
            // A null ipaddr throws NullReferenceException from Split before any request is made.
            splitStr = ipaddr.Split('.');
            // Exactly four dot-separated parts are required. A three-part or five-part string
            // returns CommandError, not ArgumentError, and nothing is sent.
            if (splitStr.Length != 4)
            {
                return Result.CommandError;
            }

            for (i = 0; i < splitStr.Length; i++)
            {
                byte temp;
                // Each part must parse as a byte, so "256", a letter, or an empty part produced by
                // two adjacent dots fails.
                if (!byte.TryParse(splitStr[i], out temp))
                {
                    return Result.CommandError;
                }

                // The original text of each part is forwarded rather than the parsed byte, and the
                // parts are rejoined with commas instead of dots.
                joined += splitStr[i];
                if (i != splitStr.Length - 1)
                {
                    joined += ",";
                }
            }

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.MultipathIpaddr);
            param.Add(ParameterKey.value, joined);
            // The joined text is tagged ToString, as with the other string-valued commands.
            param[ParameterKey.value] = ParameterConvertType.ToString;

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：マルチパス通信ipアドレスゲット
        /// </summary>
        /// <param name="ipaddr"></param>
        /// <returns></returns>
        public Result GetMultipathIpaddr(ref string ipaddr)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            int i;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.MultipathIpaddr);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                // Exactly four entries are required. They are joined with dots and appended to the
                // caller's string, so ipaddr should start empty. The entries are not checked to be
                // numbers.
                if ((strArray != null) && (strArray.Length == 4))
                {
                    for (i = 0; i < strArray.Length; i++)
                    {
                        ipaddr += strArray.GetValue(i).ToString();
                        if (i != strArray.Length - 1)
                        {
                            ipaddr += ".";
                        }
                    }
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：地磁気キャリブレーション開始
        /// </summary>
        /// <param name="mag_minmax"></param>
        /// <returns></returns>
        public Result ExecMagnetCalibration(ref string mag_minmax)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            int i;

            // A Set carrying a fixed value of 1. MagnetCalib is not in the layout-changing list,
            // so streaming is not interrupted.
            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.MagnetCalib);
            param.Add(ParameterKey.value, 1);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                // The reply must carry exactly six entries, which are appended comma-separated to
                // mag_minmax with no numeric check.
                if ((strArray != null) && (strArray.Length == 6))
                {
                    for (i = 0; i < strArray.Length; i++)
                    {
                        mag_minmax += strArray.GetValue(i).ToString();
                        if (i != strArray.Length - 1)
                        {
                            mag_minmax += ",";
                        }
                    }
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：加速度値ゲット
        /// </summary>
        /// <param name="accel_data"></param>
        /// <returns></returns>
        public Result GetAccelData(ref string accel_data)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            int i;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.AccelData);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                // Three entries are required. They are appended comma-separated to accel_data as
                // received, so a non-empty input string gets them concatenated directly onto its
                // end.
                if ((strArray != null) && (strArray.Length == 3))
                {
                    for (i = 0; i < strArray.Length; i++)
                    {
                        accel_data += strArray.GetValue(i).ToString();
                        if (i != strArray.Length - 1)
                        {
                            accel_data += ",";
                        }
                    }
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：ジャイロ値ゲット
        /// </summary>
        /// <param name="gyro_data"></param>
        /// <returns></returns>
        public Result GetGyroData(ref string gyro_data)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            int i;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.GyroData);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                // Same three-entry contract as GetAccelData; gyro_data gains the values joined by
                // commas, and any other count leaves it untouched.
                if ((strArray != null) && (strArray.Length == 3))
                {
                    for (i = 0; i < strArray.Length; i++)
                    {
                        gyro_data += strArray.GetValue(i).ToString();
                        if (i != strArray.Length - 1)
                        {
                            gyro_data += ",";
                        }
                    }
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：地磁気値ゲット
        /// </summary>
        /// <param name="magnet_data"></param>
        /// <returns></returns>
        public Result GetMagnetData(ref string magnet_data)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            int i;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.MagnetData);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                // Three entries, comma-joined and appended to magnet_data, with no validation of
                // their content.
                if ((strArray != null) && (strArray.Length == 3))
                {
                    for (i = 0; i < strArray.Length; i++)
                    {
                        magnet_data += strArray.GetValue(i).ToString();
                        if (i != strArray.Length - 1)
                        {
                            magnet_data += ",";
                        }
                    }
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：傾斜角ゲット
        /// </summary>
        /// <param name="tilt_angle"></param>
        /// <returns></returns>
        public Result GetTiltAngle(ref string tilt_angle)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            int i;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.TiltAngle);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                // Three entries, comma-joined and appended to tilt_angle; the caller should pass
                // an empty string to get only the new values.
                if ((strArray != null) && (strArray.Length == 3))
                {
                    for (i = 0; i < strArray.Length; i++)
                    {
                        tilt_angle += strArray.GetValue(i).ToString();
                        if (i != strArray.Length - 1)
                        {
                            tilt_angle += ",";
                        }
                    }
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：方位角ゲット
        /// </summary>
        /// <param name="azimuth_angle"></param>
        /// <returns></returns>
        public Result GetAzimuthAngle(ref string azimuth_angle)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.AzimuthAngle);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    // Unlike the three-value readers, this replaces azimuth_angle with the single
                    // entry instead of appending to it.
                    azimuth_angle = strArray[0];
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：イメージタイプセット
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Result SetOutputMode(OutputMode mode)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetOutputMode called. mode=" + mode);

            param.Add(ParameterKey.func, CommandFunction.Set);
            // NumOfOutputImage is in the layout-changing list, so this send is bracketed by an
            // automatic streaming stop and a restart if streaming was running.
            param.Add(ParameterKey.cmd, CommandName.NumOfOutputImage);
            param.Add(ParameterKey.value, (int)mode);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    // ChangedOutputMode fires only on an accepted send, with the requested mode.
                    OnChangedOutputModeEvent(mode);
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：イメージタイプゲット
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Result GetOutputMode(ref OutputMode mode)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            int value;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.NumOfOutputImage);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out value))
                    {
                        return Result.CommandError;
                    }
                    if (!Enum.IsDefined(typeof(OutputMode), value))
                    {
                        return Result.CommandError;
                    }
                    mode = (OutputMode)value;
                    // A successful read also raises ChangedOutputMode, so callers polling the mode
                    // generate an event on every valid reply.
                    OnChangedOutputModeEvent(mode);
                    Debug.WriteLine("GetOutputMode called. mode=" + mode);
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }

        /// <summary>
        /// コマンド：データタイプ1セット
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public Result SetDataType1(DataType type)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetDataType1 called. type=" + type);

            param.Add(ParameterKey.func, CommandFunction.Set);
            // S_OutputImage1 is in the layout-changing list, so streaming is stopped around this
            // request.
            param.Add(ParameterKey.cmd, CommandName.S_OutputImage1);
            param.Add(ParameterKey.value, (int)type);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    // The requested type is announced only after the device accepts it.
                    OnChangedDataType1Event(type);
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：データタイプ1ゲット
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public Result GetDataType1(ref DataType type)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            int value;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.S_OutputImage1);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out value))
                    {
                        return Result.CommandError;
                    }
                    if (!Enum.IsDefined(typeof(DataType), value))
                    {
                        return Result.CommandError;
                    }
                    type = (DataType)value;
                    // Each valid read re-announces the first output's type to subscribers.
                    OnChangedDataType1Event(type);
                    Debug.WriteLine("GetDataType1 called. type=" + type);
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：データタイプ2セット
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public Result SetDataType2(DataType type)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetDataType2 called. type=" + type);

            param.Add(ParameterKey.func, CommandFunction.Set);
            // S_OutputImage2 triggers the same stop and restart as the first output's command.
            param.Add(ParameterKey.cmd, CommandName.S_OutputImage2);
            param.Add(ParameterKey.value, (int)type);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    OnChangedDataType2Event(type);
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：データタイプ2ゲット
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public Result GetDataType2(ref DataType type)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;
            int value;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.S_OutputImage2);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out value))
                    {
                        return Result.CommandError;
                    }
                    if (!Enum.IsDefined(typeof(DataType), value))
                    {
                        return Result.CommandError;
                    }
                    type = (DataType)value;
                    // Like GetDataType1, a successful read raises the event even when the type is
                    // unchanged.
                    OnChangedDataType2Event(type);
                    Debug.WriteLine("GetDataType2 called. type=" + type);
                    return Result.OK;
                }
            }
            return Result.CommandError;
        }

        /// <summary>
        /// コマンド：日時セット
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public Result SetDate(string timestamp)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetDate called. type=");

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.Date);
            param.Add(ParameterKey.value, timestamp);
            // The timestamp is sent as text without any format check; there is no matching getter.
            param[ParameterKey.value] = ParameterConvertType.ToString;

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：分情報除去レベルセット
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public Result SetNrLevel(int level)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetNrLevel called. level=" + level);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.S_NrLevel);
            // The ushort cast wraps out-of-range input; only the getter enforces 1..8.
            param.Add(ParameterKey.value, (ushort)level);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：分情報除去レベルゲット
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public Result GetNrLevel(ref int level)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.S_NrLevel);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out level))
                    {
                        return Result.CommandError;
                    }
                    // Accepts 1 through 8 inclusive; 0 is rejected even though it parses.
                    if ((1 <= level) && (level <= 8))
                    {
                        Debug.WriteLine("GetNrLevel called. level=" + level);
                        return Result.OK;
                    }
                    else
                    {
                        return Result.CommandError;
                    }
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：背景データ平均化のための取り込みスパンセット
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public Result SetBgUpdateInterval(int value)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetBgUpdateInterval called. value=" + value);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.S_BgUpdateInterval);
            // Sent as ushort after an unchecked cast, with no range check before sending.
            param.Add(ParameterKey.value, (ushort)value);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：背景データ平均化のための取り込みスパンゲット
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public Result GetBgUpdateInterval(ref int value)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.S_BgUpdateInterval);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out value))
                    {
                        return Result.CommandError;
                    }
                    // Valid intervals are 1 through 8 inclusive.
                    if ((1 <= value) && (value <= 8))
                    {
                        Debug.WriteLine("GetBgUpdateInterval called. value=" + value);
                        return Result.OK;
                    }
                    else
                    {
                        return Result.CommandError;
                    }
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：背景データリセット
        /// </summary>
        /// <returns></returns>
        public Result ResetBgImage()
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("ResetBgImage called. value=" + 1);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.S_BgImageReset);
            // A Set with the fixed value 1, used as a trigger with no caller-supplied argument.
            param.Add(ParameterKey.value, (ushort)1);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：背景データ平均化のための取り込み枚数セット
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public Result SetBgUpdateQuantity(int value)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetBgUpdateQuantity called. value=" + value);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.S_BgUpdateQuantity);
            // Sent unchecked as ushort; GetBgUpdateQuantity bounds the readback to 1..11.
            param.Add(ParameterKey.value, (ushort)value);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：背景データ平均化のための取り込み枚数ゲット
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public Result GetBgUpdateQuantity(ref int value)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.S_BgUpdateQuantity);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out value))
                    {
                        return Result.CommandError;
                    }
                    // Accepts 1 through 11 inclusive.
                    if ((1 <= value) && (value <= 11))
                    {
                        Debug.WriteLine("GetBgUpdateQuantity called. value=" + value);
                        return Result.OK;
                    }
                    else
                    {
                        return Result.CommandError;
                    }
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：X4000用
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public Result SetMoveDetectParam(int value)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetMoveDetectParam called. value=" + value);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.S_MoveDetectParam);
            // Cast to ushort with no range check; the getter limits replies to 1..5.
            param.Add(ParameterKey.value, (ushort)value);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：X4000用
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public Result GetMoveDetectParam(ref int value)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.S_MoveDetectParam);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out value))
                    {
                        return Result.CommandError;
                    }
                    // Valid values are 1 through 5 inclusive.
                    if ((1 <= value) && (value <= 5))
                    {
                        Debug.WriteLine("GetMoveDetectParam called. value=" + value);
                        return Result.OK;
                    }
                    else
                    {
                        return Result.CommandError;
                    }
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：エスト測距スリープモードセット
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public Result SetLongExposureMode(int value)
        {
            CommandParam param = new CommandParam();
            string[] strArray = null;
            Debug.WriteLine("SetLongExposueMode called. value=" + value);

            param.Add(ParameterKey.func, CommandFunction.Set);
            param.Add(ParameterKey.cmd, CommandName.LongExposureMode);
            // Any int is cast to ushort and sent, although only 0 and 1 pass the getter's check.
            param.Add(ParameterKey.value, (ushort)value);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray == null) || (strArray.Length > 0))
                {
                    return Result.OK;
                }
            }

            return Result.CommandError;
        }
        /// <summary>
        /// コマンド：エスト測距スリープモードゲット
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public Result GetLongExposureMode(ref int value)
        {
            CommandParam param = new CommandParam();
            String[] strArray = null;

            param.Add(ParameterKey.func, CommandFunction.Get);
            param.Add(ParameterKey.cmd, CommandName.LongExposureMode);

            if (this._httpIf.Execute(CgiName.camera_control, param, out strArray) == HttpResult.OK)
            {
                if ((strArray != null) && (strArray.Length == 1))
                {
                    if (!int.TryParse(strArray[0], out value))
                    {
                        return Result.CommandError;
                    }
                    // Only 0 and 1 are accepted; other integers give CommandError with value
                    // holding the parsed number.
                    if ((0 <= value) && (value <= 1))
                    {
                        Debug.WriteLine("GetFrameRate called. value=" + value);
                        return Result.OK;
                    }
                    else
                    {
                        return Result.CommandError;
                    }
                }
            }

            return Result.CommandError;
        }

        // http通信イベント
        private void _httpIf_BeforeExecute(object sender, BeforeExecuteEventArgs e)
        {
            Debug.WriteLine("BeforeEvecute Event発生");
            // Only Set requests are examined, so Get commands, resets and reboots never interrupt
            // streaming.
            if (e.Param.get_Parameter(ParameterKey.func).Equals(CommandFunction.Set))
            {
                object cmd = e.Param.get_Parameter(ParameterKey.cmd);
                // These six commands change the image stream's layout, so streaming is stopped
                // before the request goes out. isRunning is not cleared here; that is what lets
                // AfterExecute know a restart is due.
                if (cmd.Equals(CommandName.ImageKind) || cmd.Equals(CommandName.Downscale) || cmd.Equals(CommandName.NumOfOutputImage)
                    || cmd.Equals(CommandName.S_OutputImage1) || cmd.Equals(CommandName.S_OutputImage2) || cmd.Equals(CommandName.DistanceMode))
                {
                    // InnerStop runs StopDelegate directly, without the Stop wrapper, so the
                    // running flag survives for the after hook.
                    this.InnerStop();
                }
            }
        }

        private void _httpIf_AfterExecute(object sender, AfterExecuteEventArgs e)
        {
            Debug.WriteLine("AfterEvecute Event発生");

            Debug.WriteLine("Res:" + e.Result);
            // Any failed request, of any kind, marks streaming as not running. This also prevents
            // the restart below when the layout change itself failed.
            if (e.Result != HttpResult.OK)
            {
                this.isRunning = false;
            }
            // A restart happens only for the same six Set commands and only while isRunning is
            // still true. For example, SetDownScale during streaming stops it, sends, then
            // restarts it; if the send failed the flag was just cleared, so streaming stays
            // stopped.
            if (this.isRunning && e.Param.get_Parameter(ParameterKey.func).Equals(CommandFunction.Set))
            {
                object cmd = e.Param.get_Parameter(ParameterKey.cmd);
                if (cmd.Equals(CommandName.ImageKind) || cmd.Equals(CommandName.Downscale) || cmd.Equals(CommandName.NumOfOutputImage)
                    || cmd.Equals(CommandName.S_OutputImage1) || cmd.Equals(CommandName.S_OutputImage2) || cmd.Equals(CommandName.DistanceMode))
                {
                    // InnerRun's result is ignored and isRunning is not updated from it, so a
                    // failed restart still leaves IsRunning true until a later failing request or
                    // Stop.
                    this.InnerRun();
                }
            }

            return;
        }


        // 内部コマンド
        /// <summary>
        /// 内部コマンド
        /// </summary>
        /// <returns></returns>
        private Result InnerRun()
        {
            // Defaults to OK, so a missing RunDelegate counts as a successful start.
            Result ret = Result.OK;
            try
            {
                if (this.RunDelegate != null)
                {
                    // Passes the current host and port at call time, so changes to IPAddress or
                    // RtpPort take effect on the next Run or automatic restart.
                    ret = this.RunDelegate(this.IPAddress, (ushort)this.rtpPort);
                }
            }
            catch (Exception)
            {
                // Any exception from the delegate becomes ConnectError, and the exception's
                // details are not kept.
                return Result.ConnectError;
            }

            return ret;
        }
        /// <summary>
        /// 内部コマンド
        /// </summary>
        /// <returns></returns>
        private Result InnerStop()
        {
            // There is no try/catch here, so an exception from StopDelegate propagates to Stop or
            // out of the BeforeExecute handler.
            if (this.StopDelegate != null)
            {
                this.StopDelegate();
            }

            // Always returns OK, and both callers ignore the value.
            return Result.OK;
        }
    }
}
