/*
 * Shows the text given to Setup as a three-second message notification each time it is powered.
 */
using UnityEngine;

public class MessageTrigger : PowerNode
{
    private string message;

    public void Setup(string textMessage)
    {
        message = textMessage;
    }

    internal override void OnPowerNodeActivated()
    {
        Notification.Show(message, Notification.Type.message, 3f);
    }
}
