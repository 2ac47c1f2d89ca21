using System;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common
{
    /// <summary>
    /// Класс для добавления в узловую модель TreeViewNode новых комманд для узлов дерева проекта.
    /// </summary>
    public class TreeViewNodeCommands
    {
        /// <summary>
        /// Список комманд для узлов дерева проекта.
        /// </summary>
        public List<TreeViewNodeCommand> Commands;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="oType">Тип комманды.</param>
        /// <param name="oValue">Значение комманды.</param>
        public TreeViewNodeCommands(TreeViewNodeCommandType oType, ref object oValue)
        {
            Commands = new List<TreeViewNodeCommand>();
            Commands.Add(new TreeViewNodeCommand(oType, ref oValue));
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public TreeViewNodeCommands()
        {
            Commands = new List<TreeViewNodeCommand>();
        }

        /// <summary>
        /// Добавление комманды.
        /// </summary>
        /// <param name="oType">Тип комманды.</param>
        /// <param name="oValue">Значение комманды.</param>
        public void AddCommand(TreeViewNodeCommandType oType, ref object oValue)
        {
            Commands.Add(new TreeViewNodeCommand(oType, ref oValue));
        }

        /// <summary>
        /// Удаление комманды из списка комманд.
        /// </summary>
        /// <param name="item">Удаляемая комманда.</param>
        public void RemoveCommand(TreeViewNodeCommand item)
        {
            Commands.Remove(item);
        }

        /// <summary>
        /// Получение комманды по указанному типу из списка комманд. Null - комманда не найдена.
        /// </summary>
        /// <param name="oCommandType">Тип комманды.</param>
        /// <returns></returns>
        public TreeViewNodeCommand GetCommand(TreeViewNodeCommandType oCommandType)
        {
            foreach (TreeViewNodeCommand oCommand in this.Commands)
            {
                if (oCommand.Type == oCommandType)
                {
                    return oCommand;
                }
            }

            return null;
        }

        /// <summary>
        /// Получение значения комманды.
        /// </summary>
        /// <param name="oCommandType">Тип комманды.</param>
        /// <returns></returns>
        public object GetCommandValue(TreeViewNodeCommandType oCommandType)
        {
            object value = null;

            TreeViewNodeCommand oCommand = GetCommand(oCommandType);

            if (oCommand != null)
            {
                value = oCommand.Value;
            }

            return value;
        }
    }
}
