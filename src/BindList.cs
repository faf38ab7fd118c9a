/*
 * Holds the reactive values the main window binds to. The constructor detects the keyboard
 * backlight and reads StaticDefine.SensorEnable once, at construction only.
 * KeyboardColor_Visibility is derived from KeybaordBacklight, so any later write to it updates the
 * colour controls automatically; GetDevice makes such a write on a keyboard device change.
 */
using System.Reactive.Linq;
using Reactive.Bindings;
using System.Windows;

namespace DayNightMode
{
    public class BindList
    {
        // メインになるウィンドウ
        public ReactiveProperty<KeyboardDock> KeybaordBacklight { get; } = new ReactiveProperty<KeyboardDock>(KeyboardDock.Other);
        public ReactiveProperty<double> MainWindow_Height { get; } = new ReactiveProperty<double>(670);
        public ReactiveProperty<double> MainWindow_Width { get; } = new ReactiveProperty<double>(800);
        public ReactiveProperty<bool> SensorModeOn { get; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> TimerModeOn { get; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> EffectOn { get; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> KeyboardOn { get; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<Visibility> KeyboardColor_Visibility { get; }
        public ReactiveProperty<Visibility> SensorVisble { get; } = new ReactiveProperty<Visibility>(Visibility.Visible);

        public BindList()
        {
            // キーボードの有無判定（取得は1度のみ）
            KeybaordBacklight.Value = MiscFunc.CheckKeyboardBacklight();

            // センサー
            SensorVisble.Value = (StaticDefine.SensorEnable) ? Visibility.Visible : Visibility.Collapsed;

            // 色設定
            KeyboardColor_Visibility
                    = KeybaordBacklight.Select(x =>
                        {
                            // The Collapsed start value is always overwritten. RGB_LED shows the
                            // colour controls, while Single_LED and any other kind hide them but
                            // keep their layout space.
                            Visibility result = Visibility.Collapsed;
                            switch(x)
                            {
                                case KeyboardDock.RGB_LED:      result = Visibility.Visible;    break;
                                case KeyboardDock.Single_LED:
                                default:                        result = Visibility.Hidden;     break;
                            }
                            return result;
                        }
                        ).ToReactiveProperty();
        }
    }
}
