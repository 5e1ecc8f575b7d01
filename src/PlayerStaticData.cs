/*
 * Serializable player state; a new instance marks a first run with ads not removed and an energy
 * recharge time one minute in the past.
 */
using System;
using UniRx;
using UnityEngine;

[Serializable]
public class PlayerStaticData
{
    public bool firstTime;
    public bool adsRemoved;
    public DateTime energyRechargeTime;
    public PlayerStaticData()
    {
        firstTime = true;
        adsRemoved = false;
        energyRechargeTime = DateTime.Now.AddMinutes(-1);
    }
}
