/*
 * Serializable record pairing a store product ID and type with an integer value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

[Serializable]
public class IAPItem
{
    public string productID;
    public ProductType productType;
    public int value;
}
