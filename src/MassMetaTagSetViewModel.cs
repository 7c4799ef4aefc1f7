/*
 * Builds one editing view over a group of meta tag sets that are edited together. The first set in
 * the group supplies the shown name, description, sealed state and output flag. Tags are matched
 * across the group by name, so each MassMetaTagViewModel edits the same-named tag in every set at
 * once. New custom tags are added to every set in the group. ValidateNames refreshes name errors
 * after a tag is added, renamed or deleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultWpfKit
{
    public class MassMetaTagSetViewModel:ViewModelBase, IResponderController
    {
        private bool _isExpanded;

        private readonly List<MetaTagSetModel> _groupBehind;

        private bool _includeToOutput = true;


        public CatapultProject Project { get; }

        public bool IsTopicCustomMeta { get; }

        public IUrl DefinitionUrl { get; }

        public IUrl AbsoluteDefinitionUrl { get; }

        public string Name { get; }

        public string Description { get; }

        public bool Sealed { get; set; }

        public bool IncludeToOutput
        {
            get { return _includeToOutput; }
            set { SetProperty(ref _includeToOutput, value, "IncludeToOutput"); }
        }

        public ViewModelCollection<MassMetaTagViewModel> MetaTags { get; }
        public bool DirectValuesMode { get; }
        public bool IsDefinitionsMode { get { return false; } }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value, "IsExpanded"); }
        }

        public List<MetaTagSetModel> GroupBehind
        {
            get { return _groupBehind; }
        }


        /// <summary>
        /// Wraps a single set as a one-element group, so both constructors share the same path.
        /// </summary>
        public MassMetaTagSetViewModel(CatapultProject project, bool directValuesMode, MetaTagSetModel item, List<CatapultFileTagSetFile> fileTagSetFiles )
            :this(project, directValuesMode, new List<MetaTagSetModel>(1){item} , fileTagSetFiles)
        {
        }

        public MassMetaTagSetViewModel( CatapultProject project, bool directValuesMode, List<MetaTagSetModel> group,
            List<CatapultFileTagSetFile> fileTagSetFiles )
        {
            // An empty group is rejected because the first set drives every shown property.
            if( group == null || group.Count == 0 ) throw new ArgumentException( "group" );
            _groupBehind = group;
            var first = group[ 0 ];

            this.Project = project;
            DirectValuesMode = directValuesMode;

            // A set without a definition URL counts as topic custom meta, and its name and
            // description are replaced by fixed localized text.
            IsTopicCustomMeta = first.DefinitionUrl == null;
            DefinitionUrl = first.DefinitionUrl;
            AbsoluteDefinitionUrl = MetaTagsHelper.MakeDefinitionUrlAbsolute( first.DefinitionUrl, project );
            Name = IsTopicCustomMeta ? S.Get( 246, "Custom" ) : first.Name;
            Description = IsTopicCustomMeta ? S.Get( 247, "Not from meta tag set" ) : first.Description;
            Sealed = first.Sealed;
            IncludeToOutput = !first.ExcludeFromOutput;

            // Indexes every tag of every set by name, so each name maps to all tags carrying it.
            // For example, two sets that both hold Author give Author a list of two tags.
            var dic = new Dictionary< string, List< MetaTagModel > >();
            foreach ( var tagSetModel in group )
            {
                foreach ( var tag in tagSetModel )
                {
                    List<MetaTagModel> list;
                    if( dic.TryGetValue( tag.Name, out list ) )
                    {
                        list.Add( tag );
                    }
                    else
                    {
                        dic[ tag.Name ] = new List<MetaTagModel>( group.Count ){ tag };
                    }
                }
            }
            
            MetaTags = new ViewModelCollection<MassMetaTagViewModel>();
            var models = new List<MassMetaTagViewModel>();
            // Only names present in the first set get a view model, and the dictionary lookup
            // cannot miss because the first set was indexed too. A name found only in later sets
            // is left out of MetaTags.
            foreach( var tagModel in first )
            {
                models.Add( new MassMetaTagViewModel( this, dic[tagModel.Name], fileTagSetFiles ) );
			}
            // Tags are shown sorted by name; AddCustomMetaTag later appends at the end without
            // re-sorting.
            MetaTags.AddRange(models.OrderBy(x=>x.Name));
        }

        public bool OnCommand( CommandContext cc )
        {
            return false;
        }

        /// <summary>
        /// Creates one new tag in each set of the group and binds them all to a single view model,
        /// passing no tag set files. ValidateNames then flags the new tag's name, for example when
        /// it is empty.
        /// </summary>
        public MassMetaTagViewModel AddCustomMetaTag()
        {
            var newGroup = new List<MetaTagModel>();
            foreach( var tagSet in _groupBehind )
            {
                var tag = new MetaTagModel( tagSet );
                newGroup.Add( tag );
                tagSet.Add( tag );
            }
            var model = new MassMetaTagViewModel( this, newGroup, null );
            MetaTags.Add( model );
            ValidateNames();
            return model;
        }

        public void ValidateNames()
        {
            // Each tag is compared with all others, so a duplicated name marks every tag carrying
            // it, not only the later one.
            foreach( var tag in MetaTags )
            {
                if( string.IsNullOrEmpty( tag.Name ) )
                {
                    tag.SetNameError( S.Get( 248, "The meta tag name cannot be empty." ) );
                }
                else
                {
                    if( MetaTags.Any( x => x != tag && x.Name == tag.Name ))
                    {
                        tag.SetNameError( string.Format( S.Get( 245, "The set already contains meta tag with '{0}' name." ), tag.Name ) );
                    }
                    else
                    {
                        tag.RemoveNameError();
                    }
                }
            }
        }
    }
}
