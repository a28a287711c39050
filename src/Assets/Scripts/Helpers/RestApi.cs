/*
 * Coroutine wrapper around a REST GET request that polls every 0.05 seconds of real time until the
 * callbacks set HasResult or HasError or the timeout runs out. The caller yields on Execute and
 * then reads the public fields.
 */
using Proyecto26;
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Helpers
{
  public class RestGetCommand<T> where T: class
  {
    public T Result = null;
    public bool HasResult = false;
    public bool HasError = false;
    public Exception Error = null;
    readonly string _url;

    public RestGetCommand(string url)
    {
      _url = url;
    }

    public IEnumerator Execute(float timeout = 10)
    {
      // All fields are reset first, so a command can be executed again without leftover state from
      // an earlier run.
      HasResult = false;
      HasError = false;
      Error = null;
      Result = null;
      float timeToWait = timeout;
      RestClient.Get<T>(new RequestHelper
      {
        Uri = _url,
        EnableDebug = true
      }).Then(res =>
     {
       Result = res;
       HasResult = true;
       Debug.Log("Get: " + res);
     }).Catch(ex =>
     {
       HasError = true;
       Error = ex;
     });

      // When the countdown ends first, both flags stay false and Result stays null.
      while (!HasError && !HasResult && timeToWait > 0)
      {
        yield return new WaitForSecondsRealtime(0.05f);
        timeToWait -= Time.deltaTime;
      }
    }
  }
}
