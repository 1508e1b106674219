/*
 * Keeps each circuit entity's Connections array in step with its grid neighbours. Each slot holds
 * a direction offset relative to the entity's Coord. Cleared slots are set to Point.zero, and
 * AddConnection treats a slot equal to default(Point) as free. UpdateConnections rebuilds one
 * entity's list and adds the reverse direction to each neighbour.
 */
using System;
using System.Collections.Generic;
using Zalvivo.Sim;
using Zalvivo.Interfaces;

namespace Zalvivo.Managers
{
    public class ConnectionManager
    {                
        public ConnectionManager()
        {
        }
                
        /// <summary>
        /// Only the entity's own slots are cleared first; neighbours keep their existing entries,
        /// and AddConnection skips any direction already stored.
        /// </summary>
        public void UpdateConnections(ICircuitEntityBehaviour entity, Func<Point, List<ICircuitEntityBehaviour>> getNeighbours)
        {            
            if (entity == null)
                return;

            this.ClearConnections(entity);

            List<ICircuitEntityBehaviour> neighbourEntities = getNeighbours(entity.Data.Coord);
            
            foreach (ICircuitEntityBehaviour neighbour in neighbourEntities)
            {
                AddRelativeCoord(entity, neighbour.Data.Coord);
                AddRelativeCoord(neighbour, entity.Data.Coord);
            }
        }

        /// <summary>
        /// Stored offsets are relative, so each one is added to the entity's Coord before comparing
        /// with the absolute point rm; every matching slot is cleared.
        /// </summary>
        public void RemoveConnection(ICircuitEntityBehaviour circuitEntity, Point rm)
        {
            if(circuitEntity == null)
                return;

            int length = circuitEntity.Data.Connections.Length;

            for(int i = 0; i < length; i++)
            {
                Point connection = circuitEntity.Data.Connections[i];                
                if(connection + circuitEntity.Data.Coord == rm)                
                    circuitEntity.Data.Connections[i] = Point.zero;
            }
        }

        public void ClearConnections(ICircuitEntityBehaviour entity)
        {            
            for(int i = 0; i < entity.Data.Connections.Length; i++)
                entity.Data.Connections[i] = Point.zero;
        }

        /// <summary>
        /// Can add more than one direction if several of the Below, Right, Above and Left tests
        /// hold for the same pair of coordinates.
        /// </summary>
        public void AddRelativeCoord(ICircuitEntityBehaviour circuitEntity, Point neighbour)
        {                        
            if(neighbour.Below(circuitEntity.Data.Coord)) 
                AddConnection(circuitEntity, Point.down);
                
            if(neighbour.Right(circuitEntity.Data.Coord)) 
                AddConnection(circuitEntity, Point.right);

            if(neighbour.Above(circuitEntity.Data.Coord)) 
                AddConnection(circuitEntity, Point.up);

            if(neighbour.Left(circuitEntity.Data.Coord)) 
                AddConnection(circuitEntity, Point.left);
        }

        /// <summary>
        /// Does nothing when no slot equals default(Point), meaning the array is full, or when the
        /// direction is already present.
        /// </summary>
        private void AddConnection(ICircuitEntityBehaviour circuitEntity, Point coord)
        {
            int emptySlot = this.GetConnectionIndex(circuitEntity);
            if(emptySlot < 0)
                return;

            int coordInList = this.GetConnectionIndex(circuitEntity, coord);            

            if(coordInList < 0)
                circuitEntity.Data.Connections[emptySlot] = coord;            
        }

        /// <summary>
        /// Returns the first index holding coord, or -1; when no coord is given it searches for a
        /// free slot.
        /// </summary>
        private int GetConnectionIndex(ICircuitEntityBehaviour entity, Point coord = default(Point))
        {
            for(int i = 0; i < entity.Data.Connections.Length; i++)
            {
                if(entity.Data.Connections[i] == coord) 
                    return i;
            }

            return -1;
        }
    }    
}
