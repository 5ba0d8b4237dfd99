/*
 * Loads a command-definitions XML file into an in-memory catalog of command templates and hands
 * out copies of those templates by name or numeric value. The constructor first validates the file
 * against an XSD schema embedded in the assembly, then loads it into an XmlDocument and walks it
 * recursively. Each Command element becomes a ScriptCommandFrame in the list. Each Parameter
 * element below it becomes a CommandParameter added to that frame. Lookups search the list in file
 * order and return a serialization-made copy, never the stored frame.
 */
using System;
using VFC.CommInterfaces;
using System.Xml;
using System.Xml.Schema;
using System.Reflection;
using System.IO;
using Mboot;
using System.Collections.Generic;

namespace Bootloader
{
	public class CommandCatalog
	{
		// Definitions for 'Command Definitions' xml file
		private const string CmdDefElement = "Commands";
		private const string CmdElement = "Command";
		private const string CmdNameAttrib = "Name";
		private const string CmdValueAttrib = "Value";
		private const string CmdDescriptionAttrib = "Description";
		private const string CmdVersionAttrib = "Version";
		private const string CmdParametersElement = "Parameters";
		private const string CmdParamElement = "Parameter";
		private const string CmdParamNameAttrib = "Name";
		private const string CmdParamTypeAttrib = "IECType";
		private const string CmdParamOffsetAttrib = "Offset";
		private const string CmdParamLengthAttrib = "Length";
		private const string CmdParamDescriptionAttrib = "Description";
		private const string XsdFile = "Mboot.ScriptCommandDefinitions.xsd";

		/// <summary>
		/// Filled by the constructor and only read afterwards by the recursive parse.
		/// </summary>
		XmlDocument cmdDefDoc;
		/// <summary>
		/// Frames in document order, so when two entries share a name or value the earlier one wins
		/// a lookup.
		/// </summary>
		List<ScriptCommandFrame> cmdFrames = new List<ScriptCommandFrame>();

		public CommandCatalog( string fileName )
		{
			// Validation runs on its own reader before loading, so an invalid file throws before
			// any frame is built.
			ValidateXml( fileName );
			cmdDefDoc = new XmlDocument();

			cmdDefDoc.Load( new FileStream( fileName, FileMode.Open, FileAccess.Read, FileShare.Read ) );
			ParseCommandDefinitions();
		}

		// throws exception if error, quietly returns if file validated
		void ValidateXml( string path )
		{
			XmlReader reader = null;

			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				// With no resolver, external entities and schema locations named inside the file
				// are not fetched.
				settings.XmlResolver = null;
				settings.Schemas.Add( LoadSchema() );
				settings.CloseInput = true;
				settings.ValidationType = ValidationType.Schema;
				// The callback throws, so the first schema error or warning ends the read loop and
				// is rewrapped by the catch below.
				settings.ValidationEventHandler += new ValidationEventHandler( ValidationCallback );

				reader = XmlReader.Create( path, settings );

				// do this to actually cause validation
				while( reader.Read() ) ;
			}
			catch( Exception e )
			{
				throw new Exception( "Input file failed validation check, abort\n" + e.Message );
			}
			finally
			{
				if( reader != null )
					reader.Close();
			}
		}

		XmlSchema LoadSchema()
		{
			Assembly assem = Assembly.GetExecutingAssembly();

			// The resource name must match the embedded XSD exactly, including its namespace
			// prefix.
			Stream stream = assem.GetManifestResourceStream( XsdFile );

			XmlTextReader reader = new XmlTextReader( stream );
			try
			{
				// Any problem in the schema itself throws through the callback and is rewrapped in
				// the catch.
				XmlSchema schema = XmlSchema.Read( reader, new ValidationEventHandler( XsdValidationCallback ) );
				reader.Close();
				return schema;
			}
			catch( Exception e )
			{
				if( reader != null )
				{
					reader.Close();
				}

				throw new Exception( "Improper schema file, :( ?\n" + e.Message );
			}
		}

		void ParseCommandDefinitions()
		{
			XmlNode cmdDefNode = cmdDefDoc.DocumentElement;
			if( cmdDefNode.HasChildNodes )
			{
				// Starts at the root with no current frame, so a Parameter must sit inside a
				// Command to have a frame to join.
				ParseNodes( null, cmdDefNode );
			}
		}

		void ParseNodes( ScriptCommandFrame cmdFrame, XmlNode currentNode )
		{
			ScriptCommandFrame newCmdFrame = null;
			CommandParameter param = null;

			// These labels are the same strings as CmdElement and CmdParamElement. Other elements
			// and text nodes produce nothing, but their children are still walked.
			switch( currentNode.Name )
			{
				case "Command":
					newCmdFrame = ParseCommandNode( currentNode );	// new command
					cmdFrames.Add( newCmdFrame );
					break;
				case "Parameter":
					param = ParseCommandParameterNode( currentNode );
					cmdFrame.AddParam( param );
					break;
				default:
					break;
			}

			if( currentNode.HasChildNodes )
			{
				// A new Command becomes the frame its descendants attach to; otherwise the
				// parent's frame is passed down unchanged.
				if( newCmdFrame != null )
					cmdFrame = newCmdFrame;			// now add parameters to this frame

				foreach( XmlNode child in currentNode.ChildNodes )
				{
					ParseNodes( cmdFrame, child );
				}
			}
		}

		ScriptCommandFrame ParseCommandNode( XmlNode node )
		{
			string name = string.Empty;
			// This fallback from EmbeddedData is kept only when the element has no Value
			// attribute.
			ushort value = (ushort)EmbeddedData.ReadInt32( 132 );

			foreach( XmlAttribute attrib in node.Attributes )
			{
				switch( attrib.Name )
				{
					case CmdNameAttrib:
						name = attrib.Value;
						break;
					case CmdValueAttrib:
						// Parsed as a decimal integer from 0 to 65535, so "16" gives 16 while
						// "0x10" or "70000" throws.
						if( !UInt16.TryParse( attrib.Value, out value ) )
							throw new Exception( "Unable to convert value to hex" );
						break;
					case CmdDescriptionAttrib:
					// Description and Version are allowed but ignored; any other attribute name
					// throws.
					case CmdVersionAttrib:
						break;
					default:
						throw new Exception( "Invalid command frame attribute" );
				}
			}

			ScriptCommandFrame frame = new ScriptCommandFrame( name, value );

			return frame;
		}

		CommandParameter ParseCommandParameterNode( XmlNode node )
		{
			string name = string.Empty;
			// These EmbeddedData values are defaults, each replaced only when the matching
			// attribute is present.
			double value = EmbeddedData.ReadDouble( 136 );
			byte length = (byte)EmbeddedData.ReadInt32( 144 );
			ushort typeBits = (ushort)EmbeddedData.ReadInt32( 148 );

			foreach( XmlAttribute attrib in node.Attributes )
			{
				switch( attrib.Name )
				{
					case CmdNameAttrib:
						name = attrib.Value;
						break;
					case CmdParamOffsetAttrib:
						// Invariant culture keeps the decimal point fixed, so "2.5" reads as 2.5
						// on any machine locale.
						if( !double.TryParse(attrib.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture,  out value ) )
							throw new Exception( "Invalid parameter offset" );
						break;
					case CmdParamLengthAttrib:
						// Length must fit a byte, so "255" passes and "256" throws.
						if( !byte.TryParse( attrib.Value, out length ) )
							throw new Exception( "Invalid parameter length" );
						break;
					case CmdParamTypeAttrib:
						if( !ushort.TryParse( attrib.Value, out typeBits ) )
							throw new Exception( "Invalid parameter IEC type" );
						break;
					case CmdParamDescriptionAttrib:
						break;
					default:
						throw new Exception( "Invalid command parameter attribute" );
				}
			}

			CommandParameter parameter = new CommandParameter( name, value, length, typeBits );
			return parameter;
		}

		/// <summary>
		/// Throwing here makes validation fail fast, so ValidateXml sees at most one schema
		/// message.
		/// </summary>
		void ValidationCallback( object sender, ValidationEventArgs e )
		{
			throw new Exception( "Error: " + e.ToString() );
		}

		void XsdValidationCallback( object sender, ValidationEventArgs e )
		{
			throw new Exception( "Validation Error: " + e.ToString() );
		}

		public ScriptCommandFrame FindCommandByName( string commandName )
		{
			foreach( ScriptCommandFrame frame in cmdFrames )
			{
				// The comparison is ordinal and case-sensitive, so "Reset" does not match "reset".
				if( string.Equals( frame.Name, commandName ) )
				{
					// The caller gets a separate copy, so changes to its parameters do not alter
					// the stored template.
					ScriptCommandFrame templateFrame = DeepClone( frame );
					return templateFrame;
				}
			}

			// An unknown name throws rather than returning null.
			throw new Exception( "Unable to find requested command template" );
		}

		public ScriptCommandFrame FindCommandById( ushort commandValue )
		{
			foreach( ScriptCommandFrame frame in cmdFrames )
			{
				if( frame.Value == commandValue )
				{
					ScriptCommandFrame templateFrame = DeepClone( frame );
					return templateFrame;
				}
			}

			throw new Exception( "Unable to find requested command template" );
		}

		// deep clone using serialization + deserialization. so don't forget
		// the <Serializable()> attribute on everything
		ScriptCommandFrame DeepClone( ScriptCommandFrame frame )
		{
			// Every type reachable from the frame must be serializable, or Serialize throws.
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf =
					new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			MemoryStream ms = new MemoryStream();

			bf.Serialize( ms, frame );

			byte[] buf = ms.ToArray();
			ms.Write( buf, 0, buf.Length );
			// Deserialization starts from position zero and reads the first serialized object.
			ms.Seek( 0, SeekOrigin.Begin );

			ScriptCommandFrame templateFrame = (ScriptCommandFrame)bf.Deserialize( ms );
			return templateFrame;
		}
	}
}
