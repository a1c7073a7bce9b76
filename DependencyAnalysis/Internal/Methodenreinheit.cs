using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis.Internal {
    // ReSharper disable CollectionNeverUpdated.Local
    // ReSharper disable CollectionNeverUpdated.Global
    public class Methodenreinheit {
        readonly IDependencyModel _model;

        /// <summary>
        /// Patterns matched against a member's type and signature, written as "Type.§Signature". A * matches
        /// any run of characters and a ? matches one character (see MarkNonProjectMethods). A match
        /// marks the member as ModifySelf, or as ModifyCommon when it is static.
        /// </summary>
        private static readonly HashSet<string> ImpureCollectionMembers = new HashSet<string> {
            "System.Collections.Generic.IList.§Void Insert(Int32, *)",
            "System.Collections.Generic.IList.§Void set_Item(Int32, *)",
            "System.Collections.Generic.IList.§Void RemoveAt(Int32)",
            "System.Collections.Generic.ICollection.§Void Add(*)",
            "System.Collections.Generic.ICollection.§Void Clear(*)",
            "System.Collections.Generic.ICollection.§Boolean Remove(*)",
            
            "System.Collections.IList.§Void Insert(Int32, *)",
            "System.Collections.IList.§Void set_Item(Int32, *)",
            "System.Collections.IList.§Void RemoveAt(Int32)",
            "System.Collections.IList.§Void Add(*)",
            "System.Collections.IList.§Void Clear(*)",
            "System.Collections.IList.§Void Remove(*)",
            
            "System.Collections.Stack.§Void Clear()",
            "System.Collections.Stack.§* Pop()",
            "System.Collections.Stack.§Void Push(*)",
            "System.Collections.Generic.Stack.§Void Clear()",
            "System.Collections.Generic.Stack.§* Pop()",
            "System.Collections.Generic.Stack.§Void Push(*)",
            
            "System.Collections.Queue.§Void Clear()",
            "System.Collections.Queue.§* Dequeue()",
            "System.Collections.Queue.§Void Enqueue(*)",
            "System.Collections.Generic.Queue.§Void Clear()",
            "System.Collections.Generic.Queue.§* Dequeue()",
            "System.Collections.Generic.Queue.§Void Enqueue(*)",
            
            "System.Collections.LinkedList.§Void Clear()",
            "System.Collections.LinkedList.§* AddAfter(*)",
            "System.Collections.LinkedList.§* AddBefore(*)",
            "System.Collections.LinkedList.§* AddFirst(*)",
            "System.Collections.LinkedList.§* AddLast(*)",
            "System.Collections.LinkedList.§* Remove(*)",
            "System.Collections.LinkedList.§Void RemoveFirst()",
            "System.Collections.LinkedList.§Void RemoveLast()",
            "System.Collections.Generic.LinkedList.§Void Clear()",
            "System.Collections.Generic.LinkedList.§* AddAfter(*)",
            "System.Collections.Generic.LinkedList.§* AddBefore(*)",
            "System.Collections.Generic.LinkedList.§* AddFirst(*)",
            "System.Collections.Generic.LinkedList.§* AddLast(*)",
            "System.Collections.Generic.LinkedList.§* Remove(*)",
            "System.Collections.Generic.LinkedList.§Void RemoveFirst()",
            "System.Collections.Generic.LinkedList.§Void RemoveLast()",
            
            "System.Collections.ObjectModel.Collection.§Void Add(*)",
            "System.Collections.ObjectModel.Collection.§Void Clear()",
            "System.Collections.ObjectModel.Collection.§Boolean Remove(*)",
            "System.Collections.ObjectModel.Collection.§Void set_Item(Int32, *)",
            "System.Collections.ObjectModel.Collection.§Void RemoveAt(Int32)",
            "System.Collections.ObjectModel.Collection.§Void SetItem(Int32, *)",
            "System.Collections.ObjectModel.Collection.§Void RemoveItem(Int32)",
            "System.Collections.ObjectModel.Collection.§Void Insert(Int32, *)",
            "System.Collections.ObjectModel.Collection.§Void InsertItem(Int32, *)",
            "System.Collections.ObjectModel.Collection.§Void ClearItems()",
            
            "System.Collections.Generic.List.§Void Insert(Int32, *)",
            "System.Collections.Generic.List.§Void InsertRange(Int32, *)",
            "System.Collections.Generic.List.§Void set_Item(Int32, *)",
            "System.Collections.Generic.List.§Void RemoveAt(Int32)",
            "System.Collections.Generic.List.§Int32 RemoveAll(*)",
            "System.Collections.Generic.List.§Void RemoveRange(Int32, Int32)",
            "System.Collections.Generic.List.§Void Add(*)",
            "System.Collections.Generic.List.§Void AddRange(*)",
            "System.Collections.Generic.List.§Void Clear(*)",
            "System.Collections.Generic.List.§Boolean Remove(*)",
            "System.Collections.Generic.List.§Void Sort(*)",
            "System.Collections.Generic.List.§Void Reverse(*)",
            
            "System.Collections.ArrayList.§Void Insert(Int32, *)",
            "System.Collections.ArrayList.§Void InsertRange(Int32, *)",
            "System.Collections.ArrayList.§Void SetRange(Int32, *)",
            "System.Collections.ArrayList.§Void set_Item(Int32, *)",
            "System.Collections.ArrayList.§Void RemoveAt(Int32)",
            "System.Collections.ArrayList.§Void RemoveRange(Int32, Int32)",
            "System.Collections.ArrayList.§Int32 Add(*)",
            "System.Collections.ArrayList.§Void AddRange(*)",
            "System.Collections.ArrayList.§Void Clear(*)",
            "System.Collections.ArrayList.§Void Remove(*)",
            "System.Collections.ArrayList.§Void Sort(*)",
            "System.Collections.ArrayList.§Void Reverse(*)",
            
            "System.Collections.SortedList.§Void Add(*)",
            "System.Collections.SortedList.§Void Clear()",
            "System.Collections.SortedList.§Void Remove(*)",
            "System.Collections.SortedList.§Void RemoveAt(*)",
            "System.Collections.SortedList.§Void SetByIndex(Int32, *)",
            "System.Collections.SortedList.§Void set_Item(Int32, *)",
            
            "System.Collections.Generic.SortedList.§Void Add(*)",
            "System.Collections.Generic.SortedList.§Void Clear()",
            "System.Collections.Generic.SortedList.§Boolean Remove(*)",
            "System.Collections.Generic.SortedList.§Void RemoveAt(*)",
            "System.Collections.Generic.SortedList.§Void set_Item(Int32, *)",

            "System.Collections.Generic.SortedSet.§Boolean Add(*)",
            "System.Collections.Generic.SortedSet.§Void Clear()",
            "System.Collections.Generic.SortedSet.§Boolean Remove(*)",
            "System.Collections.Generic.SortedSet.§Int32 RemoveWhere(*)",
            "System.Collections.Generic.SortedSet.§Void Reverse(*)",
            "System.Collections.Generic.SortedSet.§Void ExceptWith(*)",
            "System.Collections.Generic.SortedSet.§Void IntersectWith(*)",
            "System.Collections.Generic.SortedSet.§Void SymmetricExceptWith(*)",
            "System.Collections.Generic.SortedSet.§Void UnionWith(*)",

            "System.Collections.Generic.SortedDictionary.§Void Add(*)",
            "System.Collections.Generic.SortedDictionary.§Void Clear()",
            "System.Collections.Generic.SortedDictionary.§Boolean Remove(*)",
            
            "System.Collections.Concurrent.ConcurrentQueue.§Boolean TryDequeue(*)",
            "System.Collections.Concurrent.ConcurrentQueue.§Void Enqueue(*)",
            
            // Setter immer impur
            "*.§Void set_*(*)",

            // Event handling immer impur
            "*.§Void add_*(*)",
            "*.§Void remove_*(*)",
        };

        public Methodenreinheit( IDependencyModel model ) {
            this._model = model;
        }
        /// <summary>
        /// The cast throws if a key is not a MemberDescriptor, so every key of
        /// DependenciesPerMemberOut is expected to be one.
        /// </summary>
        private static bool ProjectMethods( IDescriptor x ) {
            MemberDescriptor member = (MemberDescriptor)x;
            return member.MemberType == MemberType.Method && member.ImplementingType.Submodule.Module.IsPartOfProject;
        }

        /// <summary>
        /// The order matters. Purity is reset first, and the non-project marks must exist before
        /// the two marking passes enqueue them. MarkModifyArgument runs last because it reads the
        /// ModifySelf and CallModifySelf flags of call targets.
        /// </summary>
        public void Evaluate() {
            // Alle ProjektMehoden finden
            var methods = (from x in this._model.DependenciesPerMemberOut.Keys
                           where ProjectMethods(x)
                           select (MemberDescriptor)x).ToArray();

            // Alle rein markieren
            foreach( MemberDescriptor method in methods ) {
                // Assignment rather than |= clears any flags left by an earlier Evaluate call on
                // the same model.
                method.Purity = Purity.Pure;
            }

            // Alle externen impur setzen
            var nonProjectMethods = MarkNonProjectMethods(this._model);

            // Direkt impure Methoden mit gemeinsamen Zustand markieren
            MarkModifyCommon(methods, nonProjectMethods);
            // Direkt impure Methoden mit verändernden Parametern markieren
            MarkModifySelf(methods, nonProjectMethods);
            // Methoden, die ihre Argumente verändern, markieren
            MarkModifyArgument(methods);
        }

        private void MarkModifyArgument( IEnumerable<MemberDescriptor> methods ) {
            foreach( MemberDescriptor method in methods ) {
                // Out and ref parameters show up in the signature text as "Type ByRef" followed by
                // a comma or the closing parenthesis, e.g. "(Int32 ByRef, String)". Any such
                // parameter marks the method without further IL inspection.
                if( method.Signature.Contains( " ByRef," ) || method.Signature.Contains( " ByRef)" ) ) {
                    // Methoden-Parameter: Out, Ref
                    method.Purity |= Purity.ModifyParameter;
                    continue;
                }

                // Alle abhängigen Parameter holen
                var dependencies = this._model.DependenciesPerMemberOut[method].Where( x => x.ReferenceType == ReferenceType.Parameter ).ToArray();

                // Mögliche Typen des Parameters holen
                var parameterVariants = new HashSet<TypeDescriptor>();
                bool hasArrayType = false;
                foreach( DependencyDescriptor dependency in dependencies ) {
                    var targetType = dependency.Target.ImplementingType;
                    // This collects each parameter type plus all of its base types. The flag
                    // records whether any of them is an array type, which gates the array-store
                    // check below.
                    hasArrayType |= AddVariants( targetType, parameterVariants, true );
                }

                // Alle IL-Anweisungen auschecken
                var instructions = this._model.InstructionCache.GetInstructions(method);
                for( int i = 0; i < instructions.Count; i++ ) {
                    var instruction = instructions[i];
                    // An array store only counts when some parameter variant is an array type.
                    if( InstructionCache.StoreArrayElementInstructions.Contains( instruction.OpCode ) && hasArrayType ) {
                        // vorherige Argumente auf der Suche nach einer Methodendefinition holen
                        for( int j = i; j > -1; j-- ) {
                            Instruction preceding = instructions[j];
                            MemberDescriptor prevMember = preceding.Operand as MemberDescriptor;
                            if( prevMember != null && prevMember.IsStatic && RepresentsArrayMember( prevMember ) ) {
                                // Die nächste Methode war eine Methode, die ein Array repräsentiert, das statisch ist.
                                // Ergo: Statische Variablen- werden für die Veränderung des Parameters verwendet.
                                // abbrechen, zur nächsten Methode wechseln
                                break;
                            }
                            TypeDescriptor prevType = preceding.Operand as TypeDescriptor;
                            // Kommen wir bis hierhin, ist die Array-Veränderung an einer Front, an der wir etwas ändern können
                            if( prevType != null
                                && InstructionCache.ArgumentOpCodes.Contains( preceding.OpCode )
                                && parameterVariants.Contains( prevType )
                                && prevType.Name.EndsWith( "[]" ) ) {
                                method.Purity |= Purity.ModifyParameter;
                                break;
                            }
                        }
                    } else if( InstructionCache.MethodOpCodes.Contains( instruction.OpCode ) ) {
                        // Das Objekt einer Methode findet entsprechend auch Parameter: weitere Analyse nötig
                        MemberDescriptor callTarget = instruction.Operand as MemberDescriptor;
                        // A call only matters if its target already mutates its own object and
                        // belongs to one of the parameter types. This is why the self-modification
                        // flags must be computed before this pass.
                        if( callTarget != null && ( callTarget.Purity & ( Purity.ModifySelf | Purity.CallModifySelf ) ) != 0
                            && parameterVariants.Contains( callTarget.ImplementingType ) ) {
                            var stack = new PseudoStack { Instructions = instructions };
                            // argument tracken
                            var argument = stack.TrackCallTarget( instruction );
                            if( InstructionCache.ArgumentOpCodes.Contains( argument.OpCode ) ) {
                                // In an instance method, Ldarg_0 is this rather than a parameter;
                                // the scan goes on with the following instructions.
                                if( !method.IsStatic && argument.OpCode == OperationCode.Ldarg_0 ) {
                                    // Es wird nicht das Argument verändert: Objekt der Methodenausführung
                                    // -> weiter mit der nächsten Anweisung
                                    continue;
                                }
                                method.Purity |= Purity.ModifyParameter;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The type is added to the set even when it is null or unnamed, and in that case false is
        /// returned. Child types are always walked with upwards set to true, whatever the argument
        /// says. The result is true if the type or any visited relative has a name ending in "[]".
        /// </summary>
        public static bool AddVariants( TypeDescriptor implementingType, HashSet<TypeDescriptor> parameterVariants, bool upwards ) {
            parameterVariants.Add( implementingType );
            if( implementingType == null || implementingType.Name == null ) {
                // Das kann auftreten bei gemeinsamen Assemblies/von außerhalb
                return false;
            }
            bool hasArrayType = implementingType.Name.EndsWith( "[]" );
            // A null list means there is nothing further to visit, so only this type's own array
            // flag is returned.
            IList<TypeDescriptor> types = upwards ? implementingType.InheritedTypes : implementingType.ImplementingTypes;
            if( types == null ) {
                return hasArrayType;
            }
            foreach( var type in types ) {
                hasArrayType |= AddVariants( type, parameterVariants, true );
            }
            return hasArrayType;
        }

        /// <summary>
        /// Static methods have no object of their own and are skipped. The worklist starts with the
        /// direct self-modifiers, and their callers are appended as they are found.
        /// </summary>
        private void MarkModifySelf( MemberDescriptor[] methods, IList<MemberDescriptor> nonProjectMethods ) {
            var markedMethods = new ConcurrentQueue<MemberDescriptor>();

            // Marker bereitlegen
            foreach( MemberDescriptor method in methods ) {
                // Skip static
                if( method.IsStatic )
                    continue;

                // Modifies self
                if( ModifiesSelf( method, this._model.InstructionCache ) ) {
                    method.Purity |= Purity.ModifySelf;
                    // Setters receive ModifySelf but never enter the worklist, so their callers
                    // are not propagated from here. The comment below gives the reason.
                    if( !method.Name.StartsWith( "set_" ) ) {
                        markedMethods.Enqueue( method );
                    }
                }
            }

            // External members matched by the collection patterns seed the worklist too. This is
            // what makes project methods that call, say, List.Add on their own fields count as
            // self-modifying.
            foreach( MemberDescriptor nonProjectMethod in nonProjectMethods ) {
                if( ( nonProjectMethod.Purity & Purity.ModifySelf ) == Purity.ModifySelf
                    && !nonProjectMethod.Name.StartsWith( "set_" ) ) {
                    markedMethods.Enqueue( nonProjectMethod );
                }
            }
            // Es gibt keine update-Methoden für unsere Eigenschaften, daher können wir Marker für die Setter rausschmeißen,
            // da sie niemals während eines Aufrufs eines solchen verwendet werden.

            // Verwende für CallModifySelf die Existenz der CallModifyCommon als Markierung von
            // zukünftig zu ergänzenden CallModifySelf-Marker
            var markedMethodsCommon = new ConcurrentQueue<MemberDescriptor>();

            // The first firstSelfModifyingCount dequeues are the seeded direct modifiers. The
            // queue is FIFO, so every later dequeue is a caller added during propagation and
            // receives CallModifySelf. For example, with 3 seeds, dequeues 1 to 3 are left as they
            // are and dequeue 4 onward are marked.
            int firstSelfModifyingCount = markedMethods.Count;
            int iteration = 0;
            // The loop ends when the queue is drained. Nothing is enqueued concurrently while this
            // check runs, because the Parallel.ForEach calls below complete within each iteration.
            while( markedMethods.Count > 0 && markedMethods.TryDequeue( out MemberDescriptor currentMethodClosure ) ) {
                iteration++;
                if( iteration > firstSelfModifyingCount ) {
                    // Nach dem ersten Durchsuchen der richtigen Selbstveränderer (ModifySelf)
                    // findet nun Iteration mit CallModifySelf statt
                    currentMethodClosure.Purity |= Purity.CallModifySelf;
                }

                // Alle Assembly-Mitglieder, die diese Methode verwenden

                var relevantTypes = new List<TypeDescriptor>( currentMethodClosure.ImplementingType.ImplementingTypes ?? new TypeDescriptor[0] );
                // Callers in the method's own type or in any of its implementing types qualify.
                relevantTypes.Add( currentMethodClosure.ImplementingType );
                // Callers already flagged CallModifySelf are excluded, which stops the propagation
                // from revisiting them. The flag is only set when a caller is dequeued, so a
                // caller can be enqueued more than once before that happens.
                var relevantMethodCallers = ( from x in this._model.DependenciesPerMember[currentMethodClosure]
                                              where ( x.Source.Purity & Purity.CallModifySelf ) == 0
                                                    && !x.Source.IsStatic
                                                    && relevantTypes.Contains( x.Source.ImplementingType )
                                              select x.Source ).ToList();

                // Für jede im Typen abhängige Methode muss bestimmt werden, ob sie Felder des Typen updatet
                // (wie in ModifiesSelf) -> weiterer Backtrack
                var typeDependencies = this._model.DependenciesPerMember[currentMethodClosure];
                // A caller qualifies for the getter check when its type references a field at all
                // and it is not yet CallModifySelf.
                Func<DependencyDescriptor, bool> criteria =
                    x => ( x.Source.Purity & Purity.CallModifySelf ) == 0
                         && this._model.DependenciesPerTypeOut[x.Source.ImplementingType].Any( y => y.ReferenceType == ReferenceType.Field );


                var relevantFieldCallers = (from x in typeDependencies
                                            where criteria( x )
                                            select x.Source).ToList();

                // alle die, die eine Utility-Methode callen, auschecken, ob die Utility-Methode modifySelf ist.
                Parallel.ForEach( relevantMethodCallers, caller => {
                    var instructions = this._model.InstructionCache.GetInstructions(caller);

                    foreach( var i in instructions ) {
                        if( InstructionCache.MethodOpCodes.Contains( i.OpCode ) && Equals( currentMethodClosure, i.Operand ) ) {
                            // Call-Target Pseudo-Stack finden
                            var stack = new PseudoStack { Instructions = instructions };
                            var callTarget = stack.TrackCallTarget( i );
                            // Ldarg_0 as the call target means the caller invokes the modifier on
                            // this, so the caller modifies itself indirectly. One such call is
                            // enough, so the scan stops.
                            if( InstructionCache.ArgumentOpCodes.Contains( callTarget.OpCode ) && callTarget.OpCode == OperationCode.Ldarg_0 ) {
                                // Die aktuelle Methode ist ModifySelf, da this als Call-Target getarget wird.
                                markedMethods.Enqueue( caller );
                                break;
                            }
                        }
                    }
                } );

                Parallel.ForEach( relevantFieldCallers, caller => {
                    // setter mit zwischengeschaltetem Getter akzeptieren!!!
                    MarkModifiersThroughGetters( caller, currentMethodClosure, markedMethods, markedMethodsCommon );
                } );
            }

            // CallModifyCommon
            foreach( var marker in markedMethodsCommon ) {
                // Aufruf muss mit den ModifySelf-Methoden versehen werden
                marker.Purity |= Purity.CallModifyCommon;
            }
            // An dieser Stelle erfolgt das Durchiterieren der Indirekten Likelies.
            MarkCallModifyCommon( markedMethodsCommon );
        }
        
        /// <summary>
        /// This handles calls whose target was obtained through a field load or a getter, e.g.
        /// this.items.Add(x) or get_Items().Add(x). A static source makes the caller ModifyCommon;
        /// otherwise it is ModifySelf. Only the first call to currentMethodClosure is examined.
        /// </summary>
        private void MarkModifiersThroughGetters(
            MemberDescriptor caller, MemberDescriptor currentMethodClosure,
            ConcurrentQueue<MemberDescriptor> markedMethods,
            ConcurrentQueue<MemberDescriptor> markedMethodsCommon ) {
            // Die caller-Methode ruft die currentMethod auf. Daher, wenn currentMethod verändernd ist,
            // muss die caller-Methode markiert werden.
            var instructions = this._model.InstructionCache.GetInstructions(caller);
            var stack = new PseudoStack { Instructions = instructions };

            foreach( var i in instructions ) {
                if( InstructionCache.MethodOpCodes.Contains( i.OpCode ) && Equals( currentMethodClosure, i.Operand ) ) {
                    // The instruction that pushed the object the method is called on.
                    var callTarget = stack.TrackCallTarget( i );
                    // If it is neither a field access nor a get_ call, the method is given up at
                    // the first matching call.
                    if( ( !InstructionCache.FieldOpCodes.Contains( callTarget.OpCode ) &&
                         !( InstructionCache.MethodOpCodes.Contains( callTarget.OpCode )
                            && ( (MemberDescriptor)callTarget.Operand ).Name.StartsWith( "get_" ) ) ) ) {
                        break;
                    }
                    // At this point callTarget is either a field access or a getter call, and both
                    // carry a MemberDescriptor operand.
                    var source = (MemberDescriptor)callTarget.Operand;

                    if( source.IsStatic ) {
                        // Call ist ein ModifyCommon-Aufruf. Kann auch eine Funktion sein!
                        // Call to this --> zukünftig mit ModifyCommon versehen --> schneller
                        markedMethodsCommon.Enqueue( caller );
                        break;
                    }
                    // Das weitere wäre ein ModifySelf-Aufruf. Kann auch eine Funktion sein.
                    markedMethods.Enqueue( caller );
                    break;
                }
            }
        }
        /// <summary>
        /// A getter or property whose return type name ends in "[]", i.e. a member through which an
        /// array is reached.
        /// </summary>
        private static bool RepresentsArrayMember( MemberDescriptor member ) {
            return member.ReturningType != null
                && member.ReturningType.Name.EndsWith( "[]" )
                && ( member.MemberType == MemberType.Property || member.Name.StartsWith( "get_" ) );
        }

        /// <summary>
        /// A method is directly ModifyCommon if it stores into an array obtained from a static
        /// array member, or if it writes a static field. One hit is enough, so the scan stops
        /// there.
        /// </summary>
        private void MarkModifyCommon( IEnumerable<MemberDescriptor> methods, IEnumerable<MemberDescriptor> nonProjectMethods ) {
            var markedMethods = new ConcurrentQueue<MemberDescriptor>();

            // A single PseudoStack is reused, and its Instructions are reassigned before each
            // tracking call.
            var stack = new PseudoStack();
            foreach( var method in methods ) {
                var instructions = this._model.InstructionCache.GetInstructions(method);
                for( int i = 0; i < instructions.Count; i++ ) {
                    var instruction = instructions[i];
                    if( InstructionCache.StoreArrayElementInstructions.Contains( instruction.OpCode ) ) {
                        stack.Instructions = instructions;
                        var argument = stack.TrackCallTarget( instruction );
                        // argument muss ein statischer Array-Member (Property/Method) sein
                        var member = argument.Operand as MemberDescriptor;
                        // Stores into arrays reached some other way do not count here. This
                        // includes local arrays, parameters and instance arrays.
                        if( member == null || !member.IsStatic || !RepresentsArrayMember( member ) ) {
                            continue;
                        }
                        method.Purity |= Purity.ModifyCommon;
                        markedMethods.Enqueue( method );
                        break;
                    }
                    if( instruction.OpCode == OperationCode.Stsfld ) {
                        var member = instruction.Operand as MemberDescriptor;
                        // Static fields whose names contain "<>", or that belong to
                        // <PrivateImplementationDetails>, are not counted as shared state.
                        if( member != null && !member.Name.Contains( "<>" ) && !member.FullName.Contains( "<PrivateImplementationDetails>" ) ) {
                            // Writing to a static field: Side Effects
                            method.Purity |= Purity.ModifyCommon;
                            markedMethods.Enqueue( method );
                            break;
                        }
                    }
                }
            }

            // Externe Methoden mit der Eigenschaft ModifyCommon auf die Queue setzen
            foreach( var nonProjectMethod in nonProjectMethods ) {
                // External members matched as static by the collection patterns seed the
                // propagation alongside the project methods.
                if( ( nonProjectMethod.Purity & Purity.ModifyCommon ) == Purity.ModifyCommon ) {
                    markedMethods.Enqueue( nonProjectMethod );
                }
            }

            MarkCallModifyCommon( markedMethods );
        }

        /// <summary>
        /// This is a breadth-first propagation to all transitive callers. Seeds keep their own
        /// flags, and everything dequeued after the first firstCount entries receives
        /// CallModifyCommon. Callers already carrying that flag are not enqueued again, which
        /// bounds the loop. Enqueued but not yet dequeued entries can still be duplicated.
        /// </summary>
        private void MarkCallModifyCommon(ConcurrentQueue<MemberDescriptor> markedMethods) {
            // Nun müssen alle Methoden, die eine mit ModifyCommon versehene Methode aufrufen, auch als mit ModifyCommon
            // zu versehen markiert werden.
            int firstCount = markedMethods.Count;
            int iteration = 0;
            while( markedMethods.Count > 0 && markedMethods.TryDequeue( out var currentMethodClosure ) ) {
                iteration++;
                if( iteration > firstCount ) {
                    currentMethodClosure.Purity |= Purity.CallModifyCommon;
                }

                // Alle Aufrufer holen
                var relevantMethodCallers = (from x in this._model.DependenciesPerMember[currentMethodClosure]
                                             where ( x.Source.Purity & Purity.CallModifyCommon ) == 0
                                             select x.Source).ToList();

                // Aufrufer an die Queue hängen
                relevantMethodCallers.ForEach( markedMethods.Enqueue );
            }
        }

        /// <summary>
        /// Fields of base types can be written through this as well, so those types are accepted
        /// alongside the declaring type.
        /// </summary>
        private bool ModifiesSelf( MemberDescriptor member, InstructionCache instructionCache ) {
            // Übernimmt die aktuelle Implementing Type und alle Inherited Types, die in this benutzt werden können.
            var thisTypes = new List<TypeDescriptor>();
            // Es können auch Methoden von abgeleiteten Klassen verwendet werden. Diese werden hier ausgefiltert.
            if( member.ImplementingType.InheritedTypes != null ) {
                thisTypes.AddRange( member.ImplementingType.InheritedTypes );
            }
            thisTypes.Add( member.ImplementingType );
            return MethodModifiesField(instructionCache, new[] { member }, thisTypes);
        }

        /// <summary>
        /// This returns true as soon as any given method writes through this. That covers an
        /// instance field of a checked type, a set_ call on this, or an element of an array
        /// obtained from a member directly after Ldarg_0.
        /// </summary>
        public static bool MethodModifiesField(
                InstructionCache instructionCache, IEnumerable<MemberDescriptor> ownMethodCalls,
                IList<TypeDescriptor> checkedTypes ) {

            var stack = new PseudoStack();

            // Jede Methode hier prüfen, ob sie das Objekt, auf dem sie operiert modifiziert.
            foreach( var method in ownMethodCalls ) {
                IList<Instruction> instructions = instructionCache.GetInstructions(method);

                // The object of a store or setter call is tracked back through the pseudo stack,
                // e.g. ldarg.0, ldarg.1, ldarg.2, add, stfld stores into ldarg.0.
                stack.Instructions = instructions;
                for( int i = 0; i < instructions.Count; i++ ) {
                    var instruction = instructions[i];
                    if( InstructionCache.StoreArrayElementInstructions.Contains( instruction.OpCode ) ) {
                        // argument muss ein statischer Array-Member (Property/Method) sein
                        var argument = stack.TrackCallTarget( instruction );
                        if( argument.Operand is MemberDescriptor && RepresentsArrayMember( (MemberDescriptor)argument.Operand ) ) {
                            // The array counts as this object's own only when the instruction
                            // right before the array member is Ldarg_0, e.g. ldarg.0, call
                            // get_Items, ..., stelem.
                            var index = instructions.IndexOf( argument );
                            if( index > 0 && instructions[index - 1].OpCode == OperationCode.Ldarg_0 ) {
                                return true;
                            }
                        }
                        continue;
                    }
                    // Stfld pops the value and then the object.
                    if( instruction.OpCode == OperationCode.Stfld &&
                        stack.TrackCallTarget( instruction ).OpCode == OperationCode.Ldarg_0 ) {
                        var fieldDescriptor = (MemberDescriptor)instruction.Operand;
                        if( checkedTypes.Contains( fieldDescriptor.ImplementingType ) ) {
                            return true;
                        }
                    }
                    if( InstructionCache.MethodOpCodes.Contains( instruction.OpCode ) ) {
                        // The tail. prefix and calli name no method.
                        var target = instruction.Operand as MemberDescriptor;
                        // A setter call takes the object and the value, so the object is tracked
                        // back the same way to find a setter invoked on this.
                        if( target != null && target.Name.StartsWith( "set_" ) && stack.TrackCallTarget( instruction ).OpCode == OperationCode.Ldarg_0 ) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private static IList<MemberDescriptor> MarkNonProjectMethods( IDependencyModel model ) {
            var methods = new List<MemberDescriptor>();
            // Each pattern is escaped and then its wildcards are restored. "\*" becomes ".*" and
            // "\?" becomes ".", and the pattern is anchored at both ends. For example, "*.§Void
            // set_*(*)" matches "A.B.§Void set_Name(String)".
            var regexes = ImpureCollectionMembers.Select( pattern => new Regex( "^" + Regex.Escape( pattern ).Replace( "\\*", ".*" ).Replace( "\\?", "." ) + "$" ) ).ToArray();
            foreach( var method in model.DependenciesPerMember.Keys.OfType<MemberDescriptor>() ) {
                if( regexes.Any(x => x.IsMatch(method.ImplementingType.FullName + ".§" + method.Signature) ) ) {
                    // The purity is reset before the flag is added, so only ModifyCommon or
                    // ModifySelf remains on a matched external member.
                    method.Purity = Purity.Pure;
                    if( method.IsStatic )
                        method.Purity |= Purity.ModifyCommon;
                    else
                        method.Purity |= Purity.ModifySelf;
                    methods.Add( method );
                }
            }
            return methods;
        }
    }
}
