/*
 * Describes a device's identity and installed software as read-write properties: application and
 * API identifiers, revisions and versions, five feature blocks, package data, raw byte arrays and
 * a UUID string.
 */
using System;

namespace Core { public interface IDeviceInfo { string MCode { get; set; }
/// <summary>
/// Nullable, so an unset type stays distinct from zero.
/// </summary>
System.Nullable<ushort> DeviceType { get; set; }
byte[] MicroAppId { get; set; }
string ApplicationID { get; set; }
string ApplicationRevision { get; set; }
bool ContainsTexts { get; set; }
string APISWID { get; set; }
string APISWVersion { get; set; }
string FeatureBlock1 { get; set; }
string FeatureBlock2 { get; set; }
string FeatureBlock3 { get; set; }
string FeatureBlock4 { get; set; }
string FeatureBlock5 { get; set; }
string SWPackageID { get; set; }
string SWPackageVersion { get; set; }
byte[] DefineVDB { get; set; }
string Uuid { get; set; } } }
