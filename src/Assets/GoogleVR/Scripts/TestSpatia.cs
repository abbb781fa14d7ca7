/*
 * Unity test component: pressing G or choosing the Write context menu entry runs SpatMetaGenerator
 * on filein to produce fileout with empty stereo and crop arguments and false as the last
 * argument. Pressing F logs the SPHERICAL_UUID_ID field through both hex helpers.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class TestSpatia : UnityEngine.MonoBehaviour
{
	public string filein = @"D:\Test_withoutXML\20160719_163038a_9.mp4";
	public string fileout = @"D:\Test_withC#XML\C#20160719_163038a_9.mp4";
	static string SPHERICAL_UUID_ID = "";


	[ContextMenu("Write")]
	void Write()
	{
		Debug.LogWarning("IN");
		SpatMetaGenerator SpatGen = new SpatMetaGenerator();
		SpatGen.Initialize(filein ,fileout, "" ,"" ,false);
		SpatGen.Generate();
		Debug.LogWarning("OUT");
	}

	void Update()
	{

		if (Input.GetKeyDown(KeyCode.G))
		{
			Write();
		}
		if (Input.GetKeyDown(KeyCode.F))
		{
			Debug.LogError(strToToHexByte(SPHERICAL_UUID_ID));
			Debug.LogError (StringToHexString (SPHERICAL_UUID_ID, System.Text.Encoding.ASCII));
		}
	}
	//将string字符串转为byte[]集合的方法：
	private static byte[] strToToHexByte(string hexString)
	{
		// Spaces are removed, then each two-character pair is parsed in base 16, so 'ff cc' gives
		// 0xff and 0xcc.
		hexString = hexString.Replace(" ", "");
		if ((hexString.Length % 2) != 0)
			hexString += " ";
		byte[] returnBytes = new byte[hexString.Length / 2];
		for (int i = 0; i != returnBytes.Length; i++)
			returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
		return returnBytes;
	}



	//string转为ASCII的方法：
	private string StringToHexString(string s, Encoding encode)
	{
		byte[] data = encode.GetBytes(s);
		string hexString = "";
		for (int i = 0; i < data.Length; i++)
		{
			// Convert.ToString in base 16 adds no zero padding, so byte 0x0a becomes '%a'.
			hexString += "%" + Convert.ToString(data[i], 16);
		}
		return hexString;
	}

}
