/*
 * Counts down to Config.dedicated_shutdownDate on a dedicated server. It broadcasts system chat
 * warnings at 10, 5, 4, 3, 2 and 1 minutes and calls Application.Quit once under 5 seconds remain.
 * A coroutine started in OnEnable polls every 3 seconds and is stopped in OnDisable. Each warning
 * has its own flag, so it is sent at most once per component instance.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

namespace RENNOTIA.OGAT
{
  public class ServerRestarter : MonoBehaviour 
  {
    /// <summary>
    /// The flags are never reset, so moving the shutdown date later does not repeat warnings
    /// already sent.
    /// </summary>
    private bool sent10MinWarning = false;
    private bool sent5MinWarning = false;
    private bool sent4MinWarning = false;
    private bool sent3MinWarning = false;
    private bool sent2MinWarning = false;
    private bool sent1MinWarning = false;
    
    private void OnEnable()
    {
      StartCoroutine(CheckDate());
    }

    private void OnDisable()
    {
      StopAllCoroutines();
    }

    private IEnumerator CheckDate()
    {
      while (true)
      {
        yield return new WaitForSeconds(3.0f);
        try
        {
          if (!Config.dedicated_server_active)
          {
            // Disabling the component runs OnDisable, which stops this coroutine, so the loop ends
            // instead of continuing.
            enabled = false;
            continue;
          }
          
          // This goes negative once the date has passed. The checks are independent, so several
          // can fire in one pass: with 270 s left at the first poll, the 10- and 5-minute warnings
          // go out together.
          TimeSpan ts = Config.dedicated_shutdownDate.Subtract(DateTime.UtcNow);
          if (ts.TotalSeconds < 10 * 60 && !sent10MinWarning)
          {
            sent10MinWarning = true;
            Server.instance.sendSystemChatMsg("WARNING: Server shutdown in 10 minutes", true, true);
          }
          if (ts.TotalSeconds < 5 * 60 && !sent5MinWarning)
          {
            sent5MinWarning = true;
            Server.instance.sendSystemChatMsg("WARNING: Server shutdown in 5 minutes", true, true);
          }
          if (ts.TotalSeconds < 4 * 60 && !sent4MinWarning)
          {
            sent4MinWarning = true;
            Server.instance.sendSystemChatMsg("WARNING: Server shutdown in 4 minutes", true, true);
          }
          if (ts.TotalSeconds < 3 * 60 && !sent3MinWarning)
          {
            sent3MinWarning = true;
            Server.instance.sendSystemChatMsg("WARNING: Server shutdown in 3 minutes", true, true);
          }
          if (ts.TotalSeconds < 2 * 60 && !sent2MinWarning)
          {
            sent2MinWarning = true;
            Server.instance.sendSystemChatMsg("WARNING: Server shutdown in 2 minutes", true, true);
          }
          if (ts.TotalSeconds < 1 * 60 && !sent1MinWarning)
          {
            sent1MinWarning = true; 
            Server.instance.sendSystemChatMsg("WARNING: Server shutdown in 1 minute", true, true);
          }
          if (ts.TotalSeconds < 5)
          {
            sent1MinWarning = true; 
            Server.instance.sendSystemChatMsg("WARNING: Server shutdown", true, true);
            Application.Quit();
          }
        } 
        catch (Exception e) 
        {
          // Exceptions are logged and the loop keeps polling, so one failure does not end the
          // countdown.
          Debug.LogError(e.ToString());
          Debug.LogError(e.StackTrace);
        }
      }
    }    
  }
}
