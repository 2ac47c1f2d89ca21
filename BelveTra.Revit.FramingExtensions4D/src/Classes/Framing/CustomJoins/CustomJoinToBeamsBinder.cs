/*
 * Maps beams, by position, onto the slots of a custom connection's definition. Each definition
 * item supplies as many consecutive slots as its JoinItemDefinition.Count. The binders share the
 * same slot walk and differ only in what they return: dictionaries keyed by beam index or by beam
 * instance lists, tuples carrying the Revit instance from GetBeamAndSplittedBeams, or beams
 * grouped into numbered rows. The three row binders build on BindBeamsToCustomJoinItemzzzs, and
 * GetRowCount counts rows from the definition alone. A provider class picks a family symbol for a
 * join item, sized by either the connecting or the core layer width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.ViewModels;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins
{
    public static class CustomJoinToBeamsBinder
    {
        /// <summary>
        /// Beam i goes to the item whose slot range holds i. With item counts 2 and 3, beams 0–1
        /// take item 0 and beams 2–4 take item 1, while a sixth beam finds no slot and gets no
        /// entry. The slot counter restarts for every beam, so the walk begins again from the first
        /// item each time.
        /// </summary>
        public static Dictionary<int, ItemInJoinVm> BindBeamsToCustomJoinItems<T>( this List<T> beams, CustomConnectionBase customConnection ) where T:Element
        {
            var dic = new Dictionary<int, ItemInJoinVm>();

            for( int i = 0; i < beams.Count; i++ )
            {
                int countId = -1;
                for( int ii = 0; ii < customConnection.Definition.Items.Count; ii++ )
                {
                    bool found = false;
                    for( int iii = 0; iii < customConnection.Definition.Items[ii].JoinItemDefinition.Count; iii++ )
                    {
                        countId++;

                        if( countId == i )
                        {
                            dic.Add( i, customConnection.Definition.Items[ii].JoinItemDefinition );
                            found = true;
                            break;
                        }
                    }

                    // Leaving the outer loop as well keeps each beam to at most one match, so
                    // Dictionary.Add never meets a duplicate key.
                    if( found )
                        break;
                }
            }
            
            return dic;
        }

        /// <summary>
        /// Uses the same slot mapping, but keys each entry by the list GetBeamAndSplittedBeams
        /// returns. List keys are compared by reference, so a lookup needs the very list instance
        /// stored here.
        /// </summary>
        public static Dictionary<List<FamilyInstance>, ItemInJoinVm> BindBeamsToCustomJoinItemsWithSplit( List<FramingBeam> beams, CustomConnectionBase customConnection, Document doc )
        {
            var dic = new Dictionary<List<FamilyInstance>, ItemInJoinVm>();

            for( int i = 0; i < beams.Count; i++ )
            {
                int countId = -1;
                for( int ii = 0; ii < customConnection.Definition.Items.Count; ii++ )
                {
                    bool found = false;
                    for( int iii = 0; iii < customConnection.Definition.Items[ii].JoinItemDefinition.Count; iii++ )
                    {
                        countId++;

                        if( countId == i )
                        {
                            dic.Add( beams[i].GetBeamAndSplittedBeams( doc ), customConnection.Definition.Items[ii].JoinItemDefinition );
                            found = true;
                            break;
                        }
                    }

                    if( found )
                        break;
                }
            }
                        
            return dic;
        }

        public static List<Tuple<FamilyInstance, Tuple<FramingBeam, ItemInJoinVm>>> BindBeamsToCustomJoinItems( this List<FramingBeam> beams, CustomConnectionBase customConnection, Document doc )
        {
            var tup = new List<Tuple<FamilyInstance, Tuple<FramingBeam, ItemInJoinVm>>>();


            for( int i = 0; i < beams.Count; i++ )
            {
                int countId = -1;
                for( int ii = 0; ii < customConnection.Definition.Items.Count; ii++ )
                {
                    bool found = false;
                    for( int iii = 0; iii < customConnection.Definition.Items[ii].JoinItemDefinition.Count; iii++ )
                    {
                        countId++;

                        if( countId == i )
                        {
                            // FirstOrDefault takes the first instance of the beam and its split
                            // parts, or null when that list is empty.
                            var fi = beams[i ].GetBeamAndSplittedBeams( doc ).FirstOrDefault();
                            tup.Add( new Tuple<FamilyInstance, Tuple<FramingBeam, ItemInJoinVm>>( fi, new Tuple<FramingBeam, ItemInJoinVm>( beams[i], customConnection.Definition.Items[ii].JoinItemDefinition ) ) );

                            found = true;
                            break;
                        }
                    }

                    if( found )
                        break;
                }
            }
            
            return tup;
        }

        /// <summary>
        /// Uses the same slot mapping, returned as (definition, beam) pairs in beam order. Only
        /// beams past the last slot are dropped, and those are all at the end, so a pair's index
        /// equals its beam's index in beams.
        /// </summary>
        public static List<Tuple<ItemInJoinVm, FramingBeam>> BindBeamsToCustomJoinItemzzzs( List<FramingBeam> beams, CustomConnectionBase customConnection, Document doc )
        {
            var tup = new List<Tuple<ItemInJoinVm, FramingBeam>>();

            for( int i = 0; i < beams.Count; i++ )
            {
                int countId = -1;

                for( int ii = 0; ii < customConnection.Definition.Items.Count; ii++ )
                {
                    bool found = false;

                    for( int iii = 0; iii < customConnection.Definition.Items[ii].JoinItemDefinition.Count; iii++ )
                    {
                        countId++;
                        if( countId == i )
                        {
                            tup.Add( new Tuple<ItemInJoinVm, FramingBeam>( customConnection.Definition.Items[ii].JoinItemDefinition, beams[i] ) );
                            found = true;
                            break;
                        }
                    }

                    if( found )
                        break;
                }
            }

            return tup;
        }

        public static List<Tuple<int, List<List<FamilyInstance>>>> BindToInRows( List<FramingBeam> beams, CustomConnectionBase customConnection, Document doc )
        {
            var dic = new Dictionary<int, List<List<FamilyInstance>>>();

            // An exception ends grouping early, and the rows built so far are still returned, so a
            // failure gives a partial or empty result rather than an error.
            try
            {
                var tup = BindBeamsToCustomJoinItemzzzs( beams, customConnection, doc );

                // Starts at -1 so that the first item not joining its predecessor opens row 0. If
                // the very first item is JoinWithPrevious, it and any following joined items land
                // in row -1.
                int currentDataGridRow = -1;
                for( int i = 0; i < tup.Count; i++ )
                {
                    // Align types Normal, JoinWithPrevious, Normal give rows 0, 0, 1.
                    if( tup[i].Item1.AllignType != JoinItemAllignType.JoinWithPrevious )
                    {
                        currentDataGridRow++;
                    }

                    if( !dic.ContainsKey( currentDataGridRow ) )
                        dic.Add( currentDataGridRow, new List<List<FamilyInstance>>() );

                    // Each row holds one list per beam, namely the beam together with its split
                    // parts.
                    dic[currentDataGridRow].Add( tup[i].Item2.GetBeamAndSplittedBeams( doc, true ) );
                }

            }
            catch
            {
            }

            // Turns the row dictionary into (row number, beam lists) tuples.
            var tupOut = dic.Select( kvp => new Tuple<int, List<List<FamilyInstance>>>( kvp.Key, kvp.Value ) ).ToList();
            return tupOut;
        }

        public static Dictionary<int, List<PlateNumberAndItem< FramingBeam >>> BindRowNumbersToFramingBeams( List<FramingBeam> beams, CustomConnectionBase customConnection, Document doc )
        {
            var dic = new Dictionary<int, List<PlateNumberAndItem<FramingBeam>>>();

            try
            {
                var tup = BindBeamsToCustomJoinItemzzzs( beams, customConnection, doc );

                int currentDataGridRow = -1;
                for( int i = 0; i < tup.Count; i++ )
                {
                    if( tup[i].Item1.AllignType != JoinItemAllignType.JoinWithPrevious )
                    {
                        currentDataGridRow++;
                    }

                    if( !dic.ContainsKey( currentDataGridRow ) )
                        dic.Add( currentDataGridRow, new List<PlateNumberAndItem<FramingBeam>>() );

                    // i is the pair's index, which equals the beam's index in beams, so each entry
                    // keeps its beam's position alongside the row grouping.
                    dic[currentDataGridRow].Add( new PlateNumberAndItem<FramingBeam>(i, tup[i].Item2 ) );
                }
                
            }
            catch
            {
            }
            return dic;
        }

        public static List<PlateNumberAndItem<List<FramingBeam>>> BindDataGridRowsToFramingBeams( List<FramingBeam> beams, CustomConnectionBase customConnection, Document doc )
        {
            var outList = new List<PlateNumberAndItem< List<FramingBeam>>>();

            try
            {
                // A null beam list yields an empty result.
                if( beams != null )
                {
                    var tup = BindBeamsToCustomJoinItemzzzs( beams, customConnection, doc );

                    int currentDataGridRow = -1;
                    for( int i = 0; i < tup.Count; i++ )
                    {
                        // Here a row changes when the definition differs from the previous one by
                        // Equals, not by align type, so all slots of one item share a row. Item
                        // counts 2 and 3 give rows 0, 0, 1, 1, 1.
                        if( i == 0 || !tup[i].Item1.Equals( tup[i - 1].Item1 ) )
                            currentDataGridRow++;

                        // Row numbers only grow, so a match found by this linear search is always
                        // the last entry added.
                        var indexInList = outList.Find( x => x.PlateNumber == currentDataGridRow );
                        if( indexInList != null )
                        {
                            indexInList.Item.Add( tup[i].Item2 );
                        }
                        else
                        {
                            outList.Add( new PlateNumberAndItem<List<FramingBeam>>( currentDataGridRow, new List<FramingBeam> { tup[i].Item2 } ) );
                        }
                    }

                }
            }
            catch
            {
            }

            return outList;
        }

        /// <summary>
        /// Each slot adds a row unless its item is marked JoinWithPrevious, so the result is the
        /// sum of the counts of unmarked items. Counts 2, 3 (JoinWithPrevious) and 1 give 3. An
        /// exception returns the count reached so far.
        /// </summary>
        public static int GetRowCount( CustomConnectionBase customConnection)
        {
            int rowCount = 0;

            try
            {
                foreach( var group in customConnection.Definition.Items )
                {
                    if( group.JoinItemDefinition.Count > 0 )
                    {
                        for( int i = 0; i < group.JoinItemDefinition.Count; i++ )
                        {
                            if( group.JoinItemDefinition.AllignType != JoinItemAllignType.JoinWithPrevious )
                            {
                                rowCount++;
                            }
                        }
                    }
                }
            }
            catch
            {
            }



            return rowCount;
        }
    }

    /// <summary>
    /// Pairs a number with an item. BindDataGridRowsToFramingBeams uses the number as a row number,
    /// and BindRowNumbersToFramingBeams uses it as the beam's index.
    /// </summary>
    public class PlateNumberAndItem<T>
    {
        public int PlateNumber;
        public T Item;

        public PlateNumberAndItem(int plateNumber, T item)
        {
            PlateNumber = plateNumber;
            Item = item;
        }
    }

    public class FamilySymbolAndDimensionDataProvider : IFamilySymbolAndDimensionDataProvider
    {
        /// <summary>
        /// The connecting layer width is used only for an item rotated by 90 degrees whose depth
        /// comes automatically from the join, and only when that width is nonzero. Every other
        /// case, including a zero connecting width, sizes the symbol by the core layer width.
        /// </summary>
        public FamilySymbolAndDimensionData GetCustomItemSymbol( CustomJoinItemWithType groupItem, Document doc, double coreLayerWidth, double connectingLayerWidth )
        {
            FamilySymbolAndDimensionData ele;

            if( groupItem.JoinItemDefinition.Rotate90
                && groupItem.JoinItemDefinition.RotatedPosition == JoinItemRotatedPositionType.AutomaticDepthByJoining
                && !DoubleUtilities.IsDoublesEqual( connectingLayerWidth, 0 ) )
            {
                // The flag lives on the item's type definition, so it is saved here and restored
                // after the lookup, leaving the definition as it was for later callers.
                var previousIsDepthDefinedByExternalSources = groupItem.TypeDefinition.IsDepthDefinedByExternalSources;

                groupItem.TypeDefinition.IsDepthDefinedByExternalSources = true;
                ele = new FamilySymbolAndDimensionData( groupItem.TypeDefinition.GetSymbol( doc, connectingLayerWidth ) );

                groupItem.TypeDefinition.IsDepthDefinedByExternalSources = previousIsDepthDefinedByExternalSources;
            }
            else
            {
                ele = new FamilySymbolAndDimensionData( groupItem.TypeDefinition.GetSymbol(doc, coreLayerWidth ) );
            }

            return ele;
        }
    }
}
