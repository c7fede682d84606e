/*
 * Code-behind for the login page. After InitializeComponent builds the XAML, it subscribes to the
 * view model's error and success events and shows each error as an alert with an OK button.
 */
using System;
using Microsoft.Maui.Controls;

namespace LansaVo.Forms.Login;

public partial class Login : ContentPage
{
    public Login()
    {
        InitializeComponent();

        // Subscription happens only if the XAML set a LoginViewModel as BindingContext; any other
        // context leaves both events unhandled.
        if (BindingContext is LoginViewModel loginViewModel)
        {
            loginViewModel.ShowError += OnShowError;
            loginViewModel.LoginSuccess += OnLoginSuccess;
        }
    }

    private void OnShowError(object? sender, LoginErrorArgs e)
    {
        Console.WriteLine("Show an error!");

        // Show your UI alert
        DisplayAlert(e.Title, e.Message, "OK");
    }

    private void OnLoginSuccess(object? sender, LoginSuccessArgs e)
    {
    }
}

public class LoginErrorArgs : EventArgs
{
    public string? Title { get; set; }
    public string? Message { get; set; }
}

public class LoginSuccessArgs : EventArgs
{ }
