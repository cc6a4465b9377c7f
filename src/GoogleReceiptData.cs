/*
 * Holds a Google receipt's JSON payload and its signature as plain strings.
 */
using System.Security.Cryptography;

using UnityEngine;


public class GoogleReceiptData{
	public string json;
	public string signature;
}
