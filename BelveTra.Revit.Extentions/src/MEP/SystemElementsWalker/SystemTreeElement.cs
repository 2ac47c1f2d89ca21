using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;

using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;

using System.Collections.Generic;

using Autodesk.Revit.DB.Plumbing;

namespace BelveTra.Revit.Extentions.MEP.SystemElementsWalker
{
    /// <summary>
    /// Класс, соответсвующий элементу системы.
    /// </summary>
    public class SystemTreeElement
    {

        /// <summary>
        /// Элемент revit.
        /// </summary>
        Element e;

        /// <summary>
        /// Исходящий коннектор.
        /// Дополнительный, чтобы запоминать по какому сегменту и по какому коннектору шли в систему. Потому что у общих элементов (отводы (fitting), тройники и т.д.) 
        /// есть несколько коннекторов.
        /// </summary>
        Connector cOut;

        /// <summary>
        /// Входящий коннектор.
        /// </summary>
        Connector cIn;

        /// <summary>
        /// Информация о сантехническом приборе.
        /// </summary>
        PipeFixtureInformation pipeFixtureInformation;

        /// <summary>
        /// Соединен ли данный элемент напрямую к стояку.
        /// </summary>
        public bool directConnectionToPipe = false;

        /// <summary>
        /// Обработан ли данный элемент при выполнении функций оптимизации.
        /// </summary>
        bool optimized;

        /// <summary>
        /// Потомки элементы (относительно данного) в дереве.
        /// </summary>
        List<SystemTreeElement> childs;

        /// <summary>
        /// Родительский элемент (относительно данного в дереве).
        /// </summary>
        SystemTreeElement parent;

        /// <summary>
        /// Номер элемента в дереве по порядку. Используется при выборе элемента в дереве.
        /// </summary>
        public int orderNumber = 0;

        /// <summary>
        /// Нагрузочный узел.
        /// </summary>
        public bool DesignPoint { get; set; }

        /// <summary>
        /// Обработан ли данный элемент при выполнении функций оптимизации.
        /// </summary>
        public bool Optimized
        {
            get
            {
                return optimized;
            }

            set
            {
                optimized = value;
            }
        }

        /// <summary>
        /// Информация о сантехническом приборе.
        /// </summary>
        public PipeFixtureInformation PipeFixtureInformation
        {
            get
            {
                return pipeFixtureInformation;
            }

            set
            {
                pipeFixtureInformation = value;
            }
        }

        /// <summary>
        /// Признак того, что обработан при увязке трубопровода
        /// </summary>
        public bool Balanced
        {
            get
            {
                // Balanced is read from the Revit parameter on the element, not kept in this
                // object, so the value is shared by every tree node that wraps the same element
                // and survives after the tree is discarded.
                Parameter p = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(e, SystemGlobalParameters.Balanced_ParameterName);
                // Only the integer value 1 counts as balanced; a missing parameter or any other
                // value reads as false.
                if (p != null && p.AsInteger() == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // The assigned value is ignored: the setter always writes 1, so assigning false never
            // clears the flag. When the parameter is absent nothing is written and the getter
            // keeps returning false.
            set
            {
                Parameter p = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(e, SystemGlobalParameters.Balanced_ParameterName);
                if (p != null)
                {
                    // Setting a Revit parameter changes the model, so this setter has to run
                    // inside an open transaction.
                    p.Set(1);
                }
            }
        }

        /// <summary>
        /// Входящий коннектор.
        /// </summary>
        public Connector ConnectorIn
        {
            get
            {
                return cIn;
            }

            set
            {
                cIn = value;
            }
        }

        /// <summary>
        /// Исходящий коннектор.
        /// Дополнительный, чтобы запоминать по какому сегменту и по какому коннектору шли в систему. Потому что у общих элементов (отводы (fitting), тройники и т.д.) 
        /// есть несколько коннекторов.
        /// </summary>
        public Connector ConnectorOut
        {
            get
            {
                return cOut;
            }

            set
            {
                cOut = value;
            }
        }

        /// <summary>
        /// Элемент revit.
        /// </summary>
        public Element Element
        {
            get
            {
                return e;
            }
        }

        /// <summary>
        /// Id элемент revit.
        /// </summary>
        public ElementId Id
        {
            get
            {
                return e.Id;
            }
        }

        /// <summary>
        /// Родительский элемент (отнситительно данного в дереве).
        /// </summary>
        public SystemTreeElement Parent
        {
            get
            {
                return parent;
            }
        }

        /// <summary>
        /// Потомки элементы (относительно данного) в дереве
        /// </summary>
        public List<SystemTreeElement> Childs
        {
            get
            {
                return childs;
            }
        }

        /// <summary>
        /// Общее сопротивление по пути к данному элементу.
        /// </summary>
        double pressureDrop;
        public double PressureDrop
        {
            get
            {
                return pressureDrop;
            }

            set
            {
                pressureDrop = value;
            }
        }

        /// <summary>
        /// Дополнительное общее сопротивление по пути к данному элементу.
        /// </summary>
        double pressureDropB;
        public double PressureDropB
        {
            get
            {
                return pressureDropB;
            }

            set
            {
                pressureDropB = value;
            }
        }

        /// <summary>
        /// Суммарное сопротивление по пути к данному элементу.
        /// </summary>
        public double TotalPressureDrop
        {
            get
            {
                // TotalPressureDrop is computed on each read from the two stored parts. For
                // example, PressureDrop 120 and PressureDropB 30 give 150.
                return pressureDropB + pressureDrop;
            }
        }

        /// <summary>
        /// Общее сопротивление на участке (исключая фунцию и дополнительное сопротивления).
        /// </summary>
        double totalLineDrop;
        public double TotalLineDrop
        {
            get
            {
                return totalLineDrop;
            }

            set
            {
                totalLineDrop = value;
            }
        }

        /// <summary>
        /// Расход по данному элементу.
        /// </summary>
        double flow;
        public double Flow
        {
            get
            {
                return flow;
            }

            set
            {
                flow = value;
            }
        }

        /// <summary>
        /// Скорость по данному элементу.
        /// </summary>
        double velocity;
        public double Velocity
        {
            get
            {
                return velocity;
            }

            set
            {
                velocity = value;
            }
        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="e">Элемент revit</param>
        public SystemTreeElement(Element e):this()
        {
            // The element is stored as given; Id dereferences it, and the Balanced getter and
            // setter pass it to the parameter lookup.
            this.e = e;

            // Если элемент сегмент трубы (скорость), то запоминаем исходную (вычисленную на момент создания объекта)
            Parameter p = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(e, BuiltInParameter.RBS_PIPE_VELOCITY_PARAM);
            // Velocity is captured once, at construction, from the pipe velocity parameter.
            // Elements without that parameter start at 0, and later changes in the model are not
            // reflected unless Velocity is assigned again.
            if (p != null)
            {
                this.velocity = p.AsDouble();
            }
        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public SystemTreeElement()
        {
            optimized = false;

            // Childs is created here, so both constructors leave it non-null and the recursive
            // collectors can iterate it without a null check.
            childs = new List<SystemTreeElement>();
        }

        /// <summary>
        /// Метод, добавляющий потомка (относительно данного в дереве).
        /// </summary>
        /// <param name="e">Добавляемый потомок.</param>
        public void AddChild(SystemTreeElement e)
        {
            // AddChild sets the back link before adding the child, so Parent always points to the
            // node whose list holds it. The child is not removed from an earlier parent's list, so
            // adding it twice, or under two parents, makes it appear more than once in
            // collections.
            e.parent = this;
            childs.Add(e);
        }

        /// <summary>
        /// Метод, удаляющий потомка (относительно данного в дереве).
        /// </summary>
        /// <param name="e">Удаляемый потомок.</param>
        public void RemoveChild(SystemTreeElement e)
        {
            // RemoveChild leaves the removed node's Parent unchanged, so a detached node still
            // reports its old parent.
            childs.Remove(e);
        }


        /// <summary>
        /// Метод, собирающий Revit элементы начиная с данного (в дереве) и всех его потомков (переданный объект класса SystemTreeElement).
        /// </summary>
        /// <param name="elements">Список Revit элементов. Возвращается ссылкой.</param>
        /// <param name="systemTreeElement">Объект класса SystemTreeElement компоновщик дерева системы. Метод вызывает сам себя для каждого отпрыска данного элемента (рекурсивный метод).</param>
        public void CollectElements(ref List<ElementInfoCS> elements, SystemTreeElement systemTreeElement = null)
        {

            // Callers normally pass nothing and start from this node; the parameter is used only
            // by the recursion to step into children.
            if (systemTreeElement == null)
            {
                systemTreeElement = this;
            }

            // Nodes without an element, such as those made with the parameterless constructor, are
            // skipped, but their children are still visited. Each ElementInfoCS entry is built
            // with the flag true.
            if (systemTreeElement.Element != null)
            {
                elements.Add(new ElementInfoCS(systemTreeElement.Element, true));
            }

            // The walk is depth-first pre-order: each parent comes before its children, and
            // children keep their insertion order. There is no visited set, so a cycle in the
            // links would recurse until the stack overflows.
            foreach (SystemTreeElement element in systemTreeElement.Childs)
            {
                CollectElements(ref elements, element);
            }
        }


        /// <summary>
        /// Метод, собирающий Revit элементы начиная с данного (в дереве) и всех его потомков (переданный объект класса SystemTreeElement).
        /// </summary>
        /// <param name="elements">Список Revit элементов. Возвращается ссылкой.</param>
        /// <param name="systemTreeElement">Объект класса SystemTreeElement компоновщик дерева системы. Метод вызывает сам себя для каждого отпрыска данного элемента (рекурсивный метод).</param>
        public void CollectElements(ref List<SystemTreeElement> elements, SystemTreeElement systemTreeElement = null)
        {

            if (systemTreeElement == null)
            {
                systemTreeElement = this;
            }

            // This overload adds every node, including nodes with no element, because it collects
            // tree nodes rather than Revit elements.
            elements.Add(systemTreeElement);

            foreach (SystemTreeElement element in systemTreeElement.Childs)
            {
                CollectElements(ref elements, element);
            }
        }

    }
}
