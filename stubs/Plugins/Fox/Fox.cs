// Stand-in for the Fox ad-measurement plug-in (FoxPlugin, FoxAnalyticsSession): calls are accepted and
// logged; parameters added are sent with the next LTV or purchase event.
using System.Collections.Generic;
using UnityEngine;

public static class FoxPlugin
{
	static readonly List<string> parameters = new List<string>();

	public static void sendConversion(string returnUrl) { Debug.Log("Fox: conversion " + returnUrl); }

	public static void addParameter(string name, string value) { parameters.Add(name + "=" + value); }

	public static void sendLtv(int ltvId) { Debug.Log("Fox: LTV " + ltvId + Sent()); }

	public static void sendEventPurchase(string eventName, string action, string label, string orderId,
		string sku, string itemName, double price, int quantity, string currency)
	{
		Debug.Log("Fox: event " + eventName + " " + action + " " + sku + " " + quantity + " x " + price + " " + currency + Sent());
	}

	static string Sent()
	{
		string text = parameters.Count == 0 ? string.Empty : " (" + string.Join(", ", parameters) + ")";
		parameters.Clear();
		return text;
	}
}

public class FoxAnalyticsSession : MonoBehaviour
{
	void Start() { Debug.Log("Fox: session started"); }
}
