using System;
using System.Xml;

namespace JalneBex.Common.Configuration
{
    /// <summary>
    /// This class defines the password synchronizaion rule
    /// </summary>
    public class PasswordSynchronizationRule : IdentifiedConfigurationObject<PasswordSynchronizationRule>
    {
        /// <summary>
        /// Infinite retry count
        /// </summary>
        public const int InfiniteRetryCount = 0;


        /// <summary>
        /// Source connection
        /// </summary>
        public Guid SourceConnectionId { get; set; }

        /// <summary>
        /// Target connection
        /// </summary>
        public Guid TargetConnectionId { get; set; }

        /// <summary>
        /// The source object type. This allows the administrator the option to only
        /// turn on password syncrhonization from one user object type but not another.
        /// </summary>
        public string SourceObjectType { get; set; }

        /// <summary>
        /// The target object type. This allows the administrator the option to only
        /// turn on password syncrhonization from one user object type but not another.
        /// </summary>
        public string TargetObjectType { get; set; }

        /// <summary>
        /// The ID of the linked connection pair that houses this rule
        /// </summary>
        public Guid LinkedConnectionsPairId { get; set; }

        /// <summary>
        /// The ID of the linked object type pair in the linked connection pair
        /// that houses this rule.
        /// </summary>
        public Guid LinkedObjectTypesPairId { get; set; }

        /// <summary>
        /// The script text run when synchronizing changed passwords to the connection in question
        /// </summary>
        public string ScriptText { get; set; }

        /// <summary>
        /// The number of times to retry after a failure
        /// </summary>
        public int RetryCount { get; set; }

        /// <summary>
        /// The extension that transforms the password before it is set, as the XML content of the
        /// rule's passwordTransformationExtension element; null when the rule has none. This model
        /// carries it without running it.
        /// </summary>
        public string PasswordTransformationExtension { get; set; }

        /// <summary>
        /// Empty Constructor. A default GUID is auto generated.
        /// </summary>
        public PasswordSynchronizationRule()
            : this( Guid.NewGuid() )
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PasswordSynchronizationRule( Guid id )
            : base( id )
        {
        }

        /// <summary>
        /// Serializing method
        /// </summary>
        public override void ReadXml( XmlReader reader )
        {
            // If no pwd-sync-rule element follows, nothing is read and every property keeps its
            // current value.
            if ( reader.ReadToFollowing( "pwd-sync-rule" ) )
            {
                // Keeps reading until the input ends, so elements after the rule that share these
                // names would overwrite its values.
                while ( reader.Read() )
                {
                    if ( reader.NodeType == XmlNodeType.Element )
                    {
                        if ( reader.Name == "rule-id" )
                            this.Id = new Guid( reader.ReadString() );
                        else if ( reader.Name == "source-connection-id" )
                            this.SourceConnectionId  = new Guid( reader.ReadString() );
                        else if ( reader.Name == "target-connection-id" )
                            this.TargetConnectionId  = new Guid( reader.ReadString() );
                        else if ( reader.Name == "source-object-type" )
                            this.SourceObjectType = reader.ReadString();
                        else if ( reader.Name == "target-object-type" )
                            this.TargetObjectType = reader.ReadString();
                        else if ( reader.Name == "linked-connection-pair-id" )
                            this.LinkedConnectionsPairId = new Guid( reader.ReadString() );
                        else if ( reader.Name == "linked-types-pair-id" )
                            this.LinkedObjectTypesPairId = new Guid( reader.ReadString() );
                        else if ( reader.Name == "script-text" )
                            this.ScriptText = reader.ReadString();
                        else if ( reader.Name == "passwordTransformationExtension" )
                            this.PasswordTransformationExtension = reader.ReadInnerXml();
                        else if (reader.Name == "retry-count")
                        {
                            // A missing or unparsable number resets RetryCount to 0, which equals
                            // InfiniteRetryCount rather than "no retries".
                            RetryCount = 0;
                            int tmp = 0;
                            if( int.TryParse( reader.ReadString(), out tmp ) )
                                RetryCount = tmp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializing method
        /// </summary>
        public override void WriteXml( XmlWriter writer )
        {
            writer.WriteStartElement( "pwd-sync-rule" );

            writer.WriteElementString( "rule-id", this.Id.ToString( "B" ) );
            writer.WriteElementString( "source-connection-id", this.SourceConnectionId.ToString( "B" ) );
            writer.WriteElementString( "target-connection-id", this.TargetConnectionId.ToString( "B" ) );
            // Object types and script text may be null, since nothing here gives them a default.
            writer.WriteElementString( "source-object-type", this.SourceObjectType );
            writer.WriteElementString( "target-object-type", this.TargetObjectType );
            writer.WriteElementString( "linked-connection-pair-id", this.LinkedConnectionsPairId.ToString( "B" ) );
            writer.WriteElementString( "linked-types-pair-id", this.LinkedObjectTypesPairId.ToString( "B" ) );
            writer.WriteElementString( "script-text", this.ScriptText );
            // Written with the current culture, while int.TryParse reads it with the current
            // culture as well.
            writer.WriteElementString( "retry-count", RetryCount.ToString() );
            if ( this.PasswordTransformationExtension != null )
            {
                writer.WriteStartElement( "passwordTransformationExtension" );
                writer.WriteRaw( this.PasswordTransformationExtension );
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
