/*
 * A command pairs a TreeViewNodeCommandType with an arbitrary value, and TreeViewNodeCommands
 * keeps these commands in a list in insertion order. Only the parameterized constructor creates
 * that list, so after the parameterless one Commands stays null until assigned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BelveTra.Revit.Extentions.VB
{
	public class TreeViewNodeCommand
	{
		public TreeViewNodeCommandType Type;
		public Object Value;
		public TreeViewNodeCommand(TreeViewNodeCommandType oType, ref object oValue)
		{
			this.Type = oType;
			// GetObjectValue gives a boxed value type its own box, so this command does not share
			// it with the caller.
			this.Value = RuntimeHelpers.GetObjectValue(oValue);
		}

		public TreeViewNodeCommand()
		{
		}
	}

	public class TreeViewNodeCommands
	{
		public List<TreeViewNodeCommand> Commands;

		public TreeViewNodeCommands(TreeViewNodeCommandType oType, ref object oValue)
		{
			this.Commands = new List<TreeViewNodeCommand>();
			this.Commands.Add(new TreeViewNodeCommand(oType, ref oValue));
		}

		public TreeViewNodeCommands()
		{
		}

		public void AddCommand(TreeViewNodeCommandType oType, ref object oValue)
		{
			this.Commands.Add(new TreeViewNodeCommand(oType, ref oValue));
		}

		public void RemoveCommand(TreeViewNodeCommand item)
		{
			this.Commands.Remove(item);
		}

		public TreeViewNodeCommand GetCommand(TreeViewNodeCommandType oCommandType)
		{
			// Returns the first command of that type in insertion order, or null.
			foreach (var command in Commands)
				if (command.Type == oCommandType)
					return command;
			return null;
		}
	}
}
