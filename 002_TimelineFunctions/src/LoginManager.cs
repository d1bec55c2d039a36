/*
 * Signs the player in to Nakama through a custom id, the device, or platform game services, and
 * reports the outcome through OnLoginSucceeded or OnLoginFailed. Login goes through game services;
 * once that succeeds, its local user id is used for the Nakama login. Logout only disconnects the
 * session and does not raise OnLogouted here.
 */
using EasyMobile;
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class LoginManager : Singleton<LoginManager>
{
    public string loginEvent = "Login";
    public string logoutEvent = "Logout";
    public string changeNameEvent = "ChangeName";
    public System.Action OnLoginSucceeded;
    public System.Action<string> OnLoginFailed;
    public System.Action OnLogouted;

    public void Login()
    {
        Log("Login");
        LoginWithGoogle();
    }
    public void Logout()
    {
        NakamaManager.Instance.SessionDisConnect();
    }

    public async void LoginWithCustom(string id)
    {
        print("LoginWithCustom:" + id);
        // An exception thrown by the Nakama login or by an OnLoginSucceeded handler is passed to
        // OnLoginFailed as text.
        try
        {
            await NakamaManager.Instance.LoginWithCustom(id);
            OnLoginSucceeded();
        }
        catch (Exception e)
        {
            OnLoginFailed(e.ToString());
        }
    }

    public async void LoginWithDevice()
    {
        print("LoginWithDevice");
        try
        {
            await NakamaManager.Instance.LoginWithDevice();
            OnLoginSucceeded();
        }
        catch (Exception e)
        {
            OnLoginFailed(e.ToString());
        }
    }

    void LoginWithGoogle()
    {
        // Handlers are removed before being added so that repeated Login calls leave exactly one
        // subscription each.
        GameServices.UserLoginSucceeded -= UserLoginSucceeded;
        GameServices.UserLoginFailed -= UserLoginFailed;
        GameServices.UserLoginSucceeded += UserLoginSucceeded;
        GameServices.UserLoginFailed += UserLoginFailed;
        GameServices.Init();
    }

    async void UserLoginSucceeded()
    {
        try
        {
            await NakamaManager.Instance.LoginWithGoogle(GameServices.LocalUser.id);
            OnLoginSucceeded();
        }
        catch (Exception e)
        {
            OnLoginFailed(e.ToString());
        }
    }

    void UserLoginFailed()
    {
        OnLoginFailed($"LocalAuthentificate failed.");
    }
}
