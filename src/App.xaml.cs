/*
 * Starts the tray application. Main first checks that the per-user configuration can be opened,
 * deleting an unreadable configuration file if needed, and then takes a named mutex to learn
 * whether another instance already holds it. An instance that fails to get the mutex calls
 * ContinueProcess, which either lets it run or starts a fresh copy with a rewritten argument and
 * exits. The running instance turns its command-line words into one uint code with ConvertArgToNum
 * and its helpers, using the constants in CommandLine, and passes that code to NotifyIconWrapper.
 * The WPF application runs without any window and is ended only by an explicit Shutdown.
 */
using System;
using System.Linq;

namespace DayNightMode
{
    /// <summary>App.xaml の相互作用ロジック</summary>
    public class App : global::System.Windows.Application
    {
        /// <summary>
        /// Assigned in OnStartup from the parsed argument code; it stays null if the
        /// NotifyIconWrapper constructor throws, a case OnExit's empty catch absorbs.
        /// </summary>
        private NotifyIconWrapper notifyIcon;
        /// <summary>
        /// Declared async void so the delay can be awaited without blocking startup; an exception
        /// from construction, the delay or Init ends up in the catch below and shuts the app down.
        /// </summary>
        protected override async void OnStartup(global::System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);

            // Windowがなくても通知アイコンのスレッドはメッセージ処理する必要がある
            ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;

            //起動時にプロセスに渡された
            uint dwArg = ConvertArgToNum(e.Args.ToArray());

            try
            {
                notifyIcon = new NotifyIconWrapper(dwArg);

                //Windows起動初期は、通知領域にアイコンの表示が反映されない現象が発生するため、未来にする。
                await System.Threading.Tasks.Task.Delay(10000);
                // Runs only after the ten-second wait, once the await resumes on the WPF
                // dispatcher.
                notifyIcon.Init();
            }
            catch
            {
                // An explicit Shutdown is required because ShutdownMode is OnExplicitShutdown;
                // without it the process would keep running with nothing to show.
                System.Windows.Application.Current.Shutdown();
                return;
            }
        }

        protected override void OnExit(global::System.Windows.ExitEventArgs e)
        {
            base.OnExit(e);

            try
            {
                // Any exception from Dispose is swallowed, including the null reference raised
                // when construction failed in OnStartup.
                notifyIcon.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Decides what a process that did not get the mutex does, looking only at the first
        /// argument. It returns true when that argument is already one of the eight command words,
        /// and Main then goes on to run this process. Otherwise it returns false, after starting a
        /// new copy of the executable when a rewritten argument is available. For example, no
        /// arguments launch "ShowWindow", "lorvolin-pc-daynightmode:Timer" launches "Timer",
        /// "lorvolin-pc-daynightmode:" launches "ShowWindow", and any other input launches nothing.
        /// </summary>
        private static bool ContinueProcess(string[] originalArg)
        {
            bool booExitRequest = false;   //既定プロセスを終了させる
            string newProcessArg = "";     //新規プロセスの起動要求
            // Splitting on both ':' and ' ' lets a protocol URL such as
            // "lorvolin-pc-daynightmode:Timer" and a plain "Timer" yield the command in the same
            // slot.
            char[] splitChar = { ':', ' ' };
            // These two empty strings are only kept when there are no arguments, and that case is
            // handled separately just below.
            string[] tmpArg = new string[2] { "", "" };
            if (0 != originalArg.Length)
            {
                // A plain word such as "Timer" splits into a single element.
                // "lorvolin-pc-daynightmode:Manual Day" splits into three: the protocol, "Manual"
                // and "Day".
                tmpArg = originalArg[0].Split(splitChar);
            }
            if (0 == originalArg.Length)
            {
                // 引数なしの起動は WindowStateを ShowWindow に！
                booExitRequest = false;
                // The new process receives "ShowWindow". This process then exits, because
                // booExitRequest stays false.
                newProcessArg = CommandLine.ShowWindow;
            }
            else if (CheckArgment(tmpArg[0]))
            {
                // 引数は１つ・正常な引数 の場合、既定プロセスに送って、終了する
                booExitRequest = true;
                // null means no process is started; the launch block below is skipped anyway
                // because booExitRequest is true.
                newProcessArg = null;
            }
            else
            {
                // If neither protocol pattern below matches, newProcessArg stays empty and nothing
                // is launched.
                booExitRequest = false;
                // Traced example: "lorvolin-pc-daynightmode:Manual Day" gives tmpArg = {protocol,
                // "Manual", "Day"}. Because "Manual" is valid, elements 1 to the end are joined
                // with spaces, so the new process receives "Manual Day".
                if (0 == string.Compare(tmpArg[0], CommandLine.Protocol) && CheckArgment(tmpArg[1]))
                {
                    // 複数の引数、先頭が特定文字列で、２つ目の引数が正常な引数の場合、新規プロセスを起動して、２つ目以後を渡す
                    newProcessArg = string.Join(" ", tmpArg, 1, (tmpArg.Length - 1));
                }
                else if (0 == string.Compare(tmpArg[0], CommandLine.Protocol) && 0 == string.Compare(tmpArg[1], ""))
                {
                    // 特定文字列のみの場合、ShowWindow を新規プロセスで起動
                    newProcessArg = CommandLine.ShowWindow;
                }
            }

            if (!booExitRequest)
            {
                // An empty string means no pattern matched, so no process is started.
                if (0 != string.Compare(newProcessArg, ""))
                {
                    using (var process = new global::System.Diagnostics.Process())
                    {
                        // The new process is this same executable, located through the running
                        // assembly's path.
                        string sFileName = global::System.Reflection.Assembly.GetExecutingAssembly().Location;
                        process.StartInfo.FileName = sFileName;
                        process.StartInfo.Arguments = newProcessArg;
                        // The using block disposes only the Process object; the started process
                        // keeps running on its own.
                        process.Start();
                    }
                }
            }

            // 戻り値： 既定プロセスを終了させる
            return booExitRequest;
        }

        /// <summary>
        /// Accepts only the eight top-level command words, compared case-sensitively. Sub-words
        /// such as "Day", the bare protocol prefix and an empty string all return false.
        /// </summary>
        private static bool CheckArgment(string arg)
        {
            if (0 == string.Compare(arg, CommandLine.ShowWindow) ||
                0 == string.Compare(arg, CommandLine.ManualChange) ||
                0 == string.Compare(arg, CommandLine.Manual) ||
                0 == string.Compare(arg, CommandLine.Sensor) ||
                0 == string.Compare(arg, CommandLine.Timer) ||
                0 == string.Compare(arg, CommandLine.Effect) ||
                0 == string.Compare(arg, CommandLine.Brightness) ||
                0 == string.Compare(arg, CommandLine.Keyboard)
                )
            {
                // 正常な引数
                return true;
            }

            // 正常な引数以外
            return false;
        }
        /// <summary>
        /// Maps the startup arguments to one code from CommandLine. No arguments give Num_None, and
        /// a first word that is not recognised gives Num_Unknown. Otherwise the first word picks a
        /// category, and its helper checks the remaining words, returning Num_Unknown when they do
        /// not fit.
        /// </summary>
        private static uint ConvertArgToNum(string[] arg)
        {
            // 戻り値
            uint retNum = CommandLine.Num_None;

            // 引数なし or 残りのエレメント数が０個　⇒　引数なしで起動
            if (arg.Length == 0)
            {
                return retNum;
            }

            // あり得ない数字を戻り値でセットしている
            retNum = CommandLine.Num_Unknown;

            // 起動→ShowWindow
            if (0 == string.Compare(arg[0], CommandLine.ShowWindow))
            {
                retNum = CommandLine.Num_ShowWindow;
            }
            // 起動→Windows起動 ※ 内部専用の値であるが、CommandLineで受けれる値
            else if (0 == string.Compare(arg[0], CommandLine.ProtocolC))
            {
                // Only an exact first argument of "lorvolin-pc-daynightmode:" is treated as the
                // boot variant of ShowWindow.
                retNum = CommandLine.Num_ShowWindow_Boot;
            }
            // Normal → ManualChange
            // その他 → 不明な値
            else if (0 == string.Compare(arg[0], CommandLine.ManualChange))
            {
                // Manual_Change is honoured only while the saved Mode setting is 0; in any other
                // mode it yields Num_Unknown.
                retNum = DayNightMode.Properties.Settings.Default.Mode == 0 ?
                            CommandLine.Num_ManualChange :
                            CommandLine.Num_Unknown;
            }
            // Manual　→　通知領域表示、Day or Night 指定可能
            else if (0 == string.Compare(arg[0], CommandLine.Manual))
            {
                retNum = ConvertArgToNum_Manual(arg);
            }
            // Sensor　→　通知領域表示、強制 ManualState、On or Max 指定可能
            else if (0 == string.Compare(arg[0], CommandLine.Sensor))
            {
                retNum = ConvertArgToNum_Sensor(arg);
            }
            // Timer　→　通知領域表示、強制 ManualState、時刻指定可能
            else if (0 == string.Compare(arg[0], CommandLine.Timer))
            {
                retNum = ConvertArgToNum_Timer(arg);
            }
            // Effect　→　通知領域表示、強制 ManualState、別ウィンドウで表示
            else if (0 == string.Compare(arg[0], CommandLine.Effect))
            {
                retNum = ConvertArgToNum_Effect(arg);
            }
            // Brightness　→　通知領域表示、強制 ManualState、別ウィンドウで表示
            else if (0 == string.Compare(arg[0], CommandLine.Brightness))
            {
                retNum = ConvertArgToNum_Brightness(arg);
            }
            // Keyboard　→　通知領域表示、強制 ManualState、別ウィンドウで表示
            else if (0 == string.Compare(arg[0], CommandLine.Keyboard))
            {
                retNum = ConvertArgToNum_Keyboard(arg);
            }

            // 戻り値
            return retNum;
        }


        /// <summary>
        /// "Manual" alone gives 0x20000001, because OR-ing the base 0x20000000 with
        /// Num_ManualEnable leaves the latter unchanged. "Manual Day" gives 0x20000002 and "Manual
        /// Night" gives 0x20000003; an unknown second word or three or more words give Num_Unknown.
        /// </summary>
        private static uint ConvertArgToNum_Manual(string[] arg)
        {
            // 戻り値
            uint retNum = CommandLine.Num_Unknown;

            //Manual　→　通知領域表示
            if (arg.Length == 1)
            {
                return CommandLine.Num_Manual | CommandLine.Num_ManualEnable;
            }

            //Manual Day　→　Day
            //Manual Night　→　Night
            if (arg.Length == 2)
            {
                retNum = SearchArgArray(new ArgNum[] { new ArgNum(CommandLine.ManualDay, CommandLine.Num_ManualDay), new ArgNum(CommandLine.ManualNight, CommandLine.Num_ManualNight) }, arg[1]);
            }

            return retNum;
        }

        /// <summary>
        /// "Sensor" alone gives 0x30000000. "Sensor n" with n from 0 to 10 gives a current-level
        /// code, and "Sensor Max n" gives a maximum code; every other shape gives Num_Unknown.
        /// </summary>
        private static uint ConvertArgToNum_Sensor(string[] arg)
        {
            // 戻り値
            uint retNum = CommandLine.Num_Unknown;

            //Sensor　→　Sensor起動
            if (arg.Length == 1)
            {
                retNum = CommandLine.Num_Sensor | CommandLine.Num_SensorEnable;
            }

            //Sensor On / Sensor Max　→　設定変更
            else if (arg.Length == 2)
            {
                // 満たすなら終了
                retNum = ConvertArgToNum_SensorNow(arg[1]);
            }

            //Sensor Max xxx　→　Max
            //Sensor On Max　以外のパターンは、↑の条件で終了
            else if (arg.Length == 3 && 0 == string.Compare(arg[1], CommandLine.Sensor_Max))
            {
                // Reached only with three words. "Sensor Max" with two words goes to the branch
                // above, where "Max" fails to parse and gives Num_Unknown.
                retNum = ConvertArgToNum_SensorMax(arg[2]);
            }

            return retNum;
        }

        /// <summary>
        /// Parses a level from 0 to 10 and adds it to Num_SensorNow, so "7" gives 0x30000107.
        /// Non-numbers and values above 10 give Num_Unknown.
        /// </summary>
        private static uint ConvertArgToNum_SensorNow(string arg)
        {
            // 戻り値
            uint retNum = CommandLine.Num_Unknown;

            if (uint.TryParse(arg, out var tmpNum))
            {
                if (0 <= tmpNum && 10 >= tmpNum)
                {
                    retNum = CommandLine.Num_SensorNow + tmpNum;
                }
                else
                {
                    retNum = CommandLine.Num_Unknown;
                }
            }

            return retNum;
        }

        /// <summary>
        /// Accepts only 10, 50, 100, 150, 200 and 250, mapped to offsets 0 to 5 from Num_SensorMax,
        /// so 150 gives 0x30000013. Every other value gives Num_Unknown.
        /// </summary>
        private static uint ConvertArgToNum_SensorMax(string arg)
        {
            // 戻り値
            uint retNum = CommandLine.Num_Unknown;

            if (uint.TryParse(arg, out var tmpNum))
            {
                switch (tmpNum)
                {
                    case 10:
                        retNum = CommandLine.Num_SensorMax;
                        break;
                    case 50:
                        retNum = CommandLine.Num_SensorMax + 1;
                        break;
                    case 100:
                        retNum = CommandLine.Num_SensorMax + 2;
                        break;
                    case 150:
                        retNum = CommandLine.Num_SensorMax + 3;
                        break;
                    case 200:
                        retNum = CommandLine.Num_SensorMax + 4;
                        break;
                    case 250:
                        retNum = CommandLine.Num_SensorMax + 5;
                        break;
                    default:
                        retNum = CommandLine.Num_Unknown;
                        break;
                }
            }

            return retNum;
        }

        /// <summary>
        /// "Timer" alone gives 0x41000000. "Timer" followed by a word of at least 13 characters
        /// encodes a day time and a night time. Anything else gives Num_Unknown.
        /// </summary>
        private static uint ConvertArgToNum_Timer(string[] arg)
        {
            // 戻り値
            uint retNum = CommandLine.Num_Unknown;

            //Timer　→　Timer起動
            if (arg.Length == 1)
            {
                retNum = CommandLine.Num_Timer | CommandLine.Num_TimerEnable;

            }
            //Day_9AM　→　指定したDay&Night時刻（Day:9AM, Night:9AM）で、アプリケーションを起動。
            else if (arg.Length == 2 && 13 <= arg[1].Length && UInt32.TryParse(arg[1].Substring(0, 2), out var day_h) && UInt32.TryParse(arg[1].Substring(2, 2), out var day_m) && UInt32.TryParse(arg[1].Substring(7, 2), out var night_h) && UInt32.TryParse(arg[1].Substring(9, 2), out var night_m))
            {
                // The layout is fixed: day hour at 0–1, day minute at 2–3 and AM/PM at 4–5, then
                // night hour at 7–8, night minute at 9–10 and AM/PM at 11–12. Character 6 is never
                // checked, and characters past 12 are ignored.
                string day_am = arg[1].Substring(4, 2);
                string night_am = arg[1].Substring(11, 2);
                //--------------------------------------
                //時刻チック
                if (1 <= day_h && 12 >= day_h)
                {
                    // Minutes must be on a quarter hour so that minute / 15 fits in 0–3; any
                    // failed check leaves Num_Unknown.
                    if (0 == day_m || 15 == day_m || 30 == day_m || 45 == day_m)
                    {
                        if (0 == string.Compare(day_am, "AM") || 0 == string.Compare(day_am, "PM"))
                        {
                            if (1 <= night_h && 12 >= night_h)
                            {
                                if (0 == night_m || 15 == night_m || 30 == night_m || 45 == night_m)
                                {
                                    if (0 == string.Compare(night_am, "AM") || 0 == string.Compare(night_am, "PM"))
                                    {
                                        // Packs the times into hex digits: day hour (12 stored as
                                        // 0) at bit 20, day quarter at bit 16 and day PM flag at
                                        // bit 12, then night hour at bit 8, night quarter at bit 4
                                        // and night PM flag at bit 0. Traced example:
                                        // "0915AM-0930PM" gives 0x40000000 + 0x900000 + 0x10000 +
                                        // 0x900 + 0x20 + 0x1 = 0x40910921. The largest result is
                                        // 0x40B31B31, so bit 24 is never set and Num_TimerEnable
                                        // stays distinct.
                                        retNum = CommandLine.Num_Timer
                                               + ((12 == day_h ? 0 : day_h) << 20) + ((day_m / 15) << 16) + (0 == string.Compare(day_am, "AM") ? 0u : (0x1u << 12))
                                               + ((12 == night_h ? 0 : night_h) << 8) + ((night_m / 15) << 4) + (0 == string.Compare(night_am, "AM") ? 0u : (0x1u << 0));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return retNum;
        }

        /// <summary>
        /// Needs exactly two words. The second word picks one of nine effect codes through
        /// SearchArgArray; any other word or word count gives Num_Unknown.
        /// </summary>
        private static uint ConvertArgToNum_Effect(string[] arg)
        {
            // 戻り値
            uint retNum = CommandLine.Num_Unknown;
            //Effect Normal
            //Effect Gray
            //Effect Green
            //Effect Orange
            //Effect Red
            //Effect Blue-20
            //Effect Blue-40
            //Effect Inverted
            //Effect NotInverted
            if (2 == arg.Length)
            {
                retNum = SearchArgArray(new ArgNum[] { new ArgNum(CommandLine.EffectNormal, CommandLine.Num_EffectNormal)
                                                                        , new ArgNum(CommandLine.EffectGray, CommandLine.Num_EffectGray)
                                                                        , new ArgNum(CommandLine.EffectGreen, CommandLine.Num_EffectGreen)
                                                                        , new ArgNum(CommandLine.EffectOrange, CommandLine.Num_EffectOrange)
                                                                        , new ArgNum(CommandLine.EffectRed, CommandLine.Num_EffectRed)
                                                                        , new ArgNum(CommandLine.EffectBlue20, CommandLine.Num_EffectBlue20)
                                                                        , new ArgNum(CommandLine.EffectBlue40, CommandLine.Num_EffectBlue40)
                                                                        , new ArgNum(CommandLine.EffectInverted, CommandLine.Num_EffectInverted)
                                                                        , new ArgNum(CommandLine.EffectNotInverted, CommandLine.Num_EffectNotInverted)
                                                                        }, arg[1]);
            }

            return retNum;
        }

        /// <summary>
        /// "Disable" gives 0x60000010 and "Enable" gives 0x60000011. A multiple of 10 from 0 to 100
        /// is scaled down to 0–10, so "70" gives 0x60000007. Values like "75" or "110" give
        /// Num_Unknown.
        /// </summary>
        private static uint ConvertArgToNum_Brightness(string[] arg)
        {
            // 戻り値
            uint retNum = CommandLine.Num_Unknown;
            //Brightness 0～100
            //Brightness Disable
            //Brightness Enable
            if (2 == arg.Length)
            {
                // Brightness 0～100 の値であるかを確認
                // 数値変換可能、0 以上、100 以下、10 で割り切れる時　満たすなら￣｜
                // 完璧ではないが、楽にロジック書くならこれが一番かな
                if (0 == string.Compare(arg[1], CommandLine.BrightnessDisable))
                {
                    // 通知領域登録・解除の通知
                    retNum = CommandLine.Num_Brightness | CommandLine.Num_BrightnessDisable;
                }
                else if (0 == string.Compare(arg[1], CommandLine.BrightnessEnable))
                {
                    // 通知領域登録・解除の通知
                    retNum = CommandLine.Num_Brightness | CommandLine.Num_BrightnessEnable;
                }
                else if (UInt32.TryParse(arg[1], out var setBrightness) && 0 <= setBrightness && 100 >= setBrightness && 0 == setBrightness % 10)
                {
                    // ここでは 0 ～ 10 に丸めてから代入
                    retNum = CommandLine.Num_Brightness + (setBrightness / 10);
                }
            }

            return retNum;
        }
        /// <summary>
        /// Two words select a colour, Enable or Disable through SearchArgArray. Three words are
        /// accepted only as "Brightness n" with n from 0 to 4, giving 0x70000100 + n, so "Keyboard
        /// Brightness 3" gives 0x70000103.
        /// </summary>
        private static uint ConvertArgToNum_Keyboard(string[] arg)
        {
            // 戻り値
            uint retNum = CommandLine.Num_Unknown;
            //Keyboard Red
            //Keyboard Green
            //Keyboard Blue
            //Keyboard White
            //Keyboard Disable
            //Keyboard Enable
            if (2 == arg.Length)
            {
                retNum = SearchArgArray(new ArgNum[] { new ArgNum(CommandLine.KeyboardRed, CommandLine.Num_KeyboardRed)
                                                                        , new ArgNum(CommandLine.KeyboardGreen, CommandLine.Num_KeyboardGreen)
                                                                        , new ArgNum(CommandLine.KeyboardBlue, CommandLine.Num_KeyboardBlue)
                                                                        , new ArgNum(CommandLine.KeyboardWhite, CommandLine.Num_KeyboardWhite)
                                                                        , new ArgNum(CommandLine.KeyboardDisable, CommandLine.Num_KeyboardDisable)
                                                                        , new ArgNum(CommandLine.KeyboardEnable, CommandLine.Num_KeyboardEnable)
                                                                        }, arg[1]);
            }
            //Keyboard Brightness 0～4
            else if (3 == arg.Length)
            {
                if (0 == string.Compare(arg[1], CommandLine.KeyboardBrightness) && UInt32.TryParse(arg[2], out var settingVal) && 0 <= settingVal && 4 >= settingVal)
                {
                    retNum = CommandLine.Num_KeyboardBrightness + settingVal;
                }
            }

            return retNum;
        }
        /// <summary>
        /// Scans the table in order and returns the code of the first entry whose word equals arg,
        /// or Num_Unknown if none does. Each table passed here holds distinct words, so the order
        /// never changes the result.
        /// </summary>
        private static uint SearchArgArray(ArgNum[] argNum, string arg)
        {
            uint retNum = CommandLine.Num_Unknown;
            for (int idx = 0; idx < argNum.Length; idx++)
            {
                if (0 == string.Compare(arg, argNum[idx].Arg))
                {
                    retNum = argNum[idx].Num;
                    break;
                }
            }

            return retNum;
        }

        /// <summary>
        /// Deletes a file and waits for it to disappear. It returns true at once for a null or
        /// empty name or a file that does not exist. It tries to delete ten times, sleeping one
        /// second after each failed attempt, then checks up to ten more times, one second apart,
        /// whether the file is gone. It returns false if the file still exists, after about twenty
        /// seconds at most.
        /// </summary>
        private static bool DeleteWait(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !global::System.IO.File.Exists(filename))
            {
                return true;
            }
            // Deleting a file that is already gone does not throw, so after one successful delete
            // the remaining rounds finish immediately.
            foreach (var i in global::System.Linq.Enumerable.Range(1, 10))
            {
                try
                {
                    global::System.IO.File.Delete(filename);
                }
                catch
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
            foreach (var i in global::System.Linq.Enumerable.Range(1, 10))
            {
                try
                {
                    if (!global::System.IO.File.Exists(filename))
                    {
                        return true;
                    }
                    System.Threading.Thread.Sleep(1000);
                }
                catch { }
            }
            return false;
        }

        /// <summary>アプリケーションのエントリ ポイントを表します。</summary>
        [global::System.STAThreadAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main(string[] arg)
        {
            // Properties.Settings.Default
            try
            {
                // Opening the per-user configuration here makes an unreadable settings file raise
                // ConfigurationErrorsException before the application starts.
                global::System.Configuration.ConfigurationManager.OpenExeConfiguration(global::System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch(global::System.Configuration.ConfigurationErrorsException x)
            {
                string msg;
                string path = x.Filename;
                if (string.IsNullOrEmpty(path))
                {
                    // Some errors carry the file name only on the inner exception, so it is taken
                    // from there when the outer one has none.
                    path = (x.InnerException as global::System.Configuration.ConfigurationErrorsException)?.Filename;
                }
                // If the file cannot be removed, a startup-failure message is shown and the
                // process ends without taking the mutex.
                if (!DeleteWait(path))
                {
                    msg = DayNightMode.Properties.Resources.StartupFail;
                    global::System.Windows.MessageBox.Show(msg, global::System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);
                    return;
                }
            }

            // 複数起動制御
            string mutexName = "BraveLia";
            // A named mutex shared by every instance of the program; the process that owns it is
            // the first instance.
            var MyMutex = new global::System.Threading.Mutex(false, mutexName);
            // Records ownership so the finally block releases only a mutex this process actually
            // acquired.
            bool result = false;
            try
            {
                //ミューテックスの所有権を要求する              
                result = MyMutex.WaitOne(0, false);

                //何かウィンドウを出して、終了か新規プロセス起動
                if (!result)
                {
                    // A later instance goes on to run the app only when ContinueProcess returns
                    // true. Otherwise it exits here, possibly after starting another process.
                    if (!ContinueProcess(arg))
                    {
                        return;
                    }
                }

                // 複数起動じゃなかった場合
                global::System.Configuration.ConfigurationManager.OpenExeConfiguration(global::System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal);
                var app = new App();
                // Run blocks until shutdown, so the first instance keeps the mutex for its whole
                // lifetime.
                app.Run();
            }
            finally
            {
                //ミューテックスを解放する
                if (result)
                {
                    // ReleaseMutex throws on a mutex the caller does not own, hence the check on
                    // result.
                    MyMutex.ReleaseMutex();
                }

                MyMutex.Close();
            }
        }
    }
}
