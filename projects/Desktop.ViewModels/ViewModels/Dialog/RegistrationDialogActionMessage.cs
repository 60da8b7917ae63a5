/*
 * Carries the data a registration dialog needs from a view model to the view that shows it: a
 * window state, the person entity being edited, the people panel view model and a callback for the
 * button result. Each value is a dependency property, so it can be set through XAML binding on the
 * message. Because the type is an InteractionMessage, and so a Freezable, it also has to supply
 * new instances of itself; CreateInstanceCore does that.
 */
using Microsoft.Windows.Controls;
using System;
using System.Windows;
using Livet.Messaging;
using Common.Library;
using People.ViewModels;

namespace Desktop.ViewModels.Dialog
{
    public class RegistrationDialogActionMessage : InteractionMessage
    {
        /// <summary>
        /// The parameterless form leaves MessageKey unset; the keyed overload below is the one used
        /// when WPF asks for a fresh instance.
        /// </summary>
        public RegistrationDialogActionMessage() : base() { }

        public RegistrationDialogActionMessage(string messageKey) : base(messageKey) { }

        /// <summary>
        /// ウィンドウの最大化、最小化、サイズ変更
        /// </summary>
        public static readonly DependencyProperty WindowStateProperty =
                DependencyProperty.Register(
                    "WindowState",
                    typeof(Microsoft.Windows.Controls.WindowState),
                    typeof(RegistrationDialogActionMessage),
                    new UIPropertyMetadata());

        /// <summary>
        /// ウィンドウのサイズ変更プロパティ
        /// </summary>
        public Microsoft.Windows.Controls.WindowState WindowState
        {
            get { return (Microsoft.Windows.Controls.WindowState)GetValue(WindowStateProperty); }
            set { SetValue(WindowStateProperty, value); }
        }

        /// <summary>
        /// エンティティピープルプロパティ
        /// </summary>
        public static readonly DependencyProperty EntityPeopleProperty =
                DependencyProperty.Register(
                    "EntityPeople",
                    typeof(EntityPeople),
                    typeof(RegistrationDialogActionMessage),
                    new UIPropertyMetadata(null));

        /// <summary>
        /// エンティティピープルプロパティ
        /// </summary>
        public EntityPeople EntityPeople
        {
            // Unlike the other properties, this one and the two below are registered with a
            // default of null. A receiver that reads them without a binding or an explicit set
            // gets null.
            get { return (EntityPeople)GetValue(EntityPeopleProperty); }
            set { SetValue(EntityPeopleProperty, value); }
        }

        /// <summary>
        /// ピープルパネルビューモデルプロパティ
        /// </summary>
        public static readonly DependencyProperty PeoplePanelViewModelProperty =
                DependencyProperty.Register(
                    "PeoplePanelViewModel",
                    typeof(PeoplePanelViewModel),
                    typeof(RegistrationDialogActionMessage),
                    new UIPropertyMetadata(null));

        /// <summary>
        /// ピープルパネルビューモデルプロパティのゲッター、セッター
        /// </summary>
        public PeoplePanelViewModel PeoplePanelViewModel
        {
            get { return (PeoplePanelViewModel)GetValue(PeoplePanelViewModelProperty); }
            set { SetValue(PeoplePanelViewModelProperty, value); }
        }

        /// <summary>
        /// コールバック通知プロパティ
        /// </summary>
        public static readonly DependencyProperty CallBackProperty =
                DependencyProperty.Register(
                    "CallBack",
                    typeof(Action<DialogButtonEnum>),
                    typeof(RegistrationDialogActionMessage),
                    new UIPropertyMetadata(null));

        /// <summary>
        /// This holds the handler that is told, through a DialogButtonEnum value, which button
        /// closed the dialog. It stays null unless something sets it, so whoever invokes it must
        /// set it first.
        /// </summary>
        public Action<DialogButtonEnum> CallBack
        {
            get { return (Action<DialogButtonEnum>)GetValue(CallBackProperty); }
            set { SetValue(CallBackProperty, value); }
        }

        /// <summary>
        /// Freezable calls this when it needs a new instance, for example when cloning. The new
        /// message keeps this one's MessageKey, so a copy still answers to the same key.
        /// </summary>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new RegistrationDialogActionMessage(this.MessageKey);
        }
    }
}
