/*
 * Runs kill and restart actions for one process model. Each click may ask for confirmation, then
 * disables the action panel and hands the model to a helper along with a callback. That callback
 * moves back to the UI thread, re-enables the panel and shows a tip when a stored flag is set. The
 * model reaches the panel only through the dependency property bound in the constructor.
 */
namespace App{
public sealed partial class ProcessPanel:System.Windows.Controls.UserControl {

public ProcessPanel() {
InitializeComponent();
// The property is registered under a hidden name, so the views get the model through the property object itself.
ActionPanel.SetBinding(System.Windows.FrameworkElement.DataContextProperty, new System.Windows.Data.Binding { Source=this, Path=new System.Windows.PropertyPath(AssociatedProcessDataProperty) });
}

/// <summary>
/// Defaults to null; while it is unset, a click still shows the dialog but then does nothing.
/// </summary>
public static readonly System.Windows.DependencyProperty AssociatedProcessDataProperty=System.Windows.DependencyProperty.Register(App.ResourceStrings.ReadResourceString(1143), typeof(App.ProcessViewModel), typeof(App.ProcessPanel), new System.Windows.PropertyMetadata(null));

public App.ProcessViewModel AssociatedProcessData {
get {
return (App.ProcessViewModel)GetValue(AssociatedProcessDataProperty);
}
set {
SetValue(AssociatedProcessDataProperty, value);
}
}

private void KillBtnClick(object sender, System.Windows.RoutedEventArgs e) {
if (!App.AppSettings.SkipConfirmation) {
System.Windows.Window owner=System.Windows.Window.GetWindow(this);
App.ConfirmDialog dialog=new App.ConfirmDialog(owner.Icon, App.ResourceStrings.ReadResourceString(978));
dialog.Owner=owner;
// ShowDialog returns a nullable bool, so both false and null (closed without choosing) cancel the
// action.
if (dialog.ShowDialog()!=true) {
return;
}
}
App.ProcessViewModel processData=AssociatedProcessData;
if (processData!=null) {
// Disabling the panel blocks a second click until the finish callback re-enables it.
ActionPanel.IsEnabled=false;
App.ProcessHelper.StartWindowCloser(processData, new App.VoidAction(this.OnCloseFinished));
}
}

private void btnRestart_Click(object sender, System.Windows.RoutedEventArgs e) {
if (!App.AppSettings.SkipConfirmation) {
System.Windows.Window owner=System.Windows.Window.GetWindow(this);
App.ConfirmDialog dialog=new App.ConfirmDialog(owner.Icon, App.ResourceStrings.ReadResourceString(978));
dialog.Owner=owner;
if (dialog.ShowDialog()!=true) {
return;
}
}
App.ProcessViewModel processData=AssociatedProcessData;
if (processData!=null) {
ActionPanel.IsEnabled=false;
App.ProcessHelper.StartProcessRunner(processData, new App.VoidAction(this.OnRestartFinished));
}
}

private void OnCloseFinished() {
// Invoke runs ResumeAfterClose on the panel's dispatcher thread and blocks the caller until it
// returns, so the callback may be raised from any thread.
Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new App.VoidAction(this.ResumeAfterClose));
}

private void ResumeAfterClose() {
// Any exception, including one from showing the tip, is swallowed here and never reaches Invoke's
// caller.
try {
ActionPanel.IsEnabled=true;
if (App.AppSettings.GetFlag(App.SettingKey.Build(4, App.ResourceStrings.ReadResourceString(1130)))) {
new App.ProcessErrorArgs(System.Windows.Application.Current.MainWindow.Icon, App.TipType.ProcessTask, null).Show();
}
}
catch {
}
}

private void OnRestartFinished() {
Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new App.VoidAction(this.ResumeAfterRestart));
}

private void ResumeAfterRestart() {
// Same steps as ResumeAfterClose, reached from the restart path.
try {
ActionPanel.IsEnabled=true;
if (App.AppSettings.GetFlag(App.SettingKey.Build(4, App.ResourceStrings.ReadResourceString(1130)))) {
new App.ProcessErrorArgs(System.Windows.Application.Current.MainWindow.Icon, App.TipType.ProcessTask, null).Show();
}
}
catch {
}
}
}
}
