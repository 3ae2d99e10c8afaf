/*
 * Builds one in-memory ModConfig that fills every serialized section, so saving, reading and group
 * selection can be run without a config file. Each call to Create returns a new object graph, so
 * callers can change it freely. The sample has two install steps, file and folder items with
 * destinations, conditional patterns keyed on flags A to D, and plugin groups covering single and
 * any choice, Recommended and Required types, and condition flags.
 */
using Common;
using System;
using System.Collections.Generic;
using Common;

namespace MHW.Mod
{
    public class ModConfigTest
    {
        /// <summary>
        /// Plain strings are assigned straight to CData properties such as Name, Author and
        /// Description; this compiles through CData's implicit conversion from string.
        /// </summary>
        public static ModConfig Create() {
            // Name and Description contain angle brackets, so saving this config shows how markup
            // characters in CData elements are written out.
            return new ModConfig()
                {
                    Name = "美化整>>合",
                    VersionCode = 1,
                    Version = "1.0",
                    Author = "作者",
                    Description = "<<描述>>",
                    ModuleImage = new PreviewImage()
                    {
                        Path = "预览图"
                    },
                    ConditionalFileInstalls = new ConditionalFileInstall()
                    {
                        Patterns = new List<ConditionalPattern>(){
                            new ConditionalPattern(){
                                // The first pattern needs flags A and B both On under And. Here A
                                // comes from plugin 到腰22(脸部前置) and B from 到肩4444. Both are in the
                                // SelectAny group 替换马尾, so both can be selected together.
                                Files=new List<IFileItem>(){
                                    new ModFileItem(){
                                        // A file item and a folder item can target overlapping
                                        // paths, as here where the file goes inside the folder's
                                        // destination.
                                        Source="1.text",
                                        Destination="/nativePC/wp/1/2.text"
                                    },new ModFolderItem(){
                                        Source="wp/1",
                                        Destination="/nativePC/wp/1"
                                    }
                                },
                                Dependencies=new ModDependencies(){
                                    Operator=ModOperator.And,
                                    FlagDependencies=new List<FlagDependency>(){
                                        new FlagDependency("A",FlagState.On),
                                        new FlagDependency("B",FlagState.On)
                                    }
                                },
                            },
                           
                             new ConditionalPattern(){
                                Files=new List<IFileItem>(){
                                    new ModFileItem(){
                                        // The second pattern depends on flags C and D, which no
                                        // plugin in this sample sets. Its destinations repeat
                                        // those of the first pattern.
                                        Source="122.text",
                                        Destination="/nativePC/wp/1/2.text"
                                    },new ModFolderItem(){
                                        Source="wp/122",
                                        Destination="/nativePC/wp/1"
                                    }
                                },
                                Dependencies=new ModDependencies(){
                                    Operator=ModOperator.And,
                                    FlagDependencies=new List<FlagDependency>(){
                                        new FlagDependency("C",FlagState.On),
                                        new FlagDependency("D",FlagState.On)
                                    }                                    
                                },
                            }
                        }
                        
                    },
                    MoudleDependencies = new List<FileDependency>(){
                        new FileDependency(){
                            // One file dependency, with State Active; the file name is only sample
                            // text.
                            File="依赖文件",
                            State=ModState.Active
                        },
                    },

                    RequiredInstallFiles = new List<IFileItem>(){
                        new ModFileItem(){
                                        // Folder destinations such as /nativePC/wp/1 pass through
                                        // ModFolderItem.ResolveDestination. It trims the leading
                                        // slash, so with a data directory of D:\game the target
                                        // becomes D:\game\nativePC/wp/1, and the full-path check
                                        // passes because the target stays under D:\game\.
                                        Source="1.text",
                                        Destination="/nativePC/wp/1/2.text"
                                    },new ModFolderItem(){
                                        Source="wp/1",
                                        Destination="/nativePC/wp/1"
                                    }
                    },
                    

                    InstallSteps = new InstallStepGruop()
                    {
                        Items = new List<InstallStep>(){
                         new InstallStep(){
                             // The steps keep this order because InstallStepGruop starts as
                             // Explicit. This first step has no Visible list; the second lists
                             // flag A On under Visible.
                             Name="发型",
                             OptionalFileGroups=new List<PluginGroup>(){
                                 new PluginGroup(){
                                     // GroupSetting trace: the first plugin has no TypeDescriptor,
                                     // so IsPluginType(Recommended) is false and it starts Off.
                                     // The second is Recommended and starts On. One plugin is
                                     // already On, so the exactly-one rule leaves the first one
                                     // Off. There is no Required plugin, so both keep Enable true.
                                     Name="单选测试",
                                     Type=SelectType.SelectExactlyOne,
                                     Plugins=new ModPlugins(){
                                         Items=new List<ModPlugin>(){
                                             new ModPlugin(){
                                                 // This name appears again in group 任意可选2. Each
                                                 // GroupSetting keeps its own state list, so the two
                                                 // entries do not collide. Image paths such as
                                                 // images/1111.jpg are relative strings, and nothing
                                                 // here checks that they exist.
                                                 Name="1到22肩",
                                                 Description="测",
                                                 Files=new List<IFileItem>(){
                                                    new ModFileItem(){
                                                        Source="1.text",
                                                        Destination="/nativePC/hair/1/2.text"
                                                    },
                                                    new ModFolderItem(){
                                                        Source="hair/11",
                                                        Destination="/nativePC/hair/1"
                                                    }
                                                 },
                                                 Image = new PreviewImage()
                                                 {
                                                     Path = "images/1111.jpg"
                                                 },
                                             },
                                             new ModPlugin(){
                                                 Name="77到2腰",
                                                 Description="单选测试，默认非第一",
                                                 
                                                 Files=new List<IFileItem>(){
                                                    new ModFileItem(){
                                                        // Same source file and destination as the first
                                                        // plugin; only the folder item differs, hair/222 to
                                                        // /nativePC/hair/2.
                                                        Source="1.text",
                                                        Destination="/nativePC/hair/1/2.text"
                                                    },
                                                    new ModFolderItem(){
                                                        Source="hair/222",
                                                        Destination="/nativePC/hair/2"
                                                    }
                                                 },
                                                 Image = new PreviewImage()
                                                 {
                                                     Path = "images/2222.jpg"
                                                 },
                                                 TypeDescriptor= new List<TypeDescriptor>(){
                                                     new TypeDescriptor(PluginType.Recommended)
                                                 }
                                             },
                                         }
                                     }
                                 },

                                 new PluginGroup(){
                                     Name="任意可选",
                                     Type=SelectType.SelectAny,
                                     Plugins=new ModPlugins(){
                                         Items=new List<ModPlugin>(){
                                             new ModPlugin(){
                                                 // Trace for this SelectAny group: the Required
                                                 // plugin is created first with Enable true and State
                                                 // Off, since it is not Recommended, and then becomes
                                                 // Required. The second plugin is created while
                                                 // Required is known and Off, so it gets Enable
                                                 // false, and the closing pass disables it again.
                                                 // Only the Required plugin stays enabled until it is
                                                 // switched on.
                                                 Name="551到肩(前置)",
                                                 Description="必选测试",
                                                 Files=new List<IFileItem>(){
                                                    new ModFileItem(){
                                                        Source="1.text",
                                                        Destination="/nativePC/hair/1/2.text"
                                                    },
                                                    new ModFolderItem(){
                                                        Source="hair/11",
                                                        Destination="/nativePC/hair/1"
                                                    }
                                                 },
                                                 Image = new PreviewImage()
                                                 {
                                                     Path = "images/1111.jpg"
                                                 },
                                                 TypeDescriptor= new List<TypeDescriptor>(){
                                                     new TypeDescriptor(PluginType.Required)
                                                 }
                                             },
                                             new ModPlugin(){
                                                 Name="到2腰11",
                                                 Description="长度到肩222",
                                                 Files=new List<IFileItem>(){
                                                    new ModFileItem(){
                                                        // This plugin has no TypeDescriptor, so it counts as
                                                        // Optional only.
                                                        Source="1.text",
                                                        Destination="/nativePC/hair/1/2.text"
                                                    },
                                                    new ModFolderItem(){
                                                        Source="hair/222",
                                                        Destination="/nativePC/hair/2"
                                                    }
                                                 },
                                                 Image = new PreviewImage()
                                                 {
                                                     Path = "images/2222.jpg"
                                                 }
                                             },
                                         }
                                     }
                                 },

                                  new PluginGroup(){
                                     Name="任意可选2",
                                     Type=SelectType.SelectAny,
                                     Plugins=new ModPlugins(){
                                         Items=new List<ModPlugin>(){
                                             new ModPlugin(){
                                                 // 任意可选2 has no Required plugin: this first one
                                                 // starts Off and enabled, and the Recommended second
                                                 // one starts On.
                                                 Name="1到22肩",
                                                 Description="长度到肩111",
                                                 Files=new List<IFileItem>(){
                                                    new ModFileItem(){
                                                        Source="1.text",
                                                        Destination="/nativePC/hair/1/2.text"
                                                    },
                                                    new ModFolderItem(){
                                                        Source="hair/11",
                                                        Destination="/nativePC/hair/1"
                                                    }
                                                 },
                                                 Image = new PreviewImage()
                                                 {
                                                     Path = "images/1111.jpg"
                                                 }
                                             },
                                             new ModPlugin(){
                                                 Name="到233腰",
                                                 Description="默认选中",
                                                 Files=new List<IFileItem>(){
                                                    new ModFileItem(){
                                                        Source="1.text",
                                                        Destination="/nativePC/hair/1/2.text"
                                                    },
                                                    new ModFolderItem(){
                                                        Source="hair/222",
                                                        Destination="/nativePC/hair/2"
                                                    }
                                                 },
                                                 TypeDescriptor= new List<TypeDescriptor>(){
                                                     new TypeDescriptor(PluginType.Recommended)
                                                 },
                                                 Image = new PreviewImage()
                                                 {
                                                     Path = "images/2222.jpg"
                                                 }
                                             },
                                         }
                                     }
                                 },

                                  new PluginGroup(){
                                     Name="替换马尾",
                                     Type=SelectType.SelectAny,
                           
                                     Plugins=new ModPlugins(){
                                         Items=new List<ModPlugin>(){
                                             new ModPlugin(){
                                                 // This plugin is both Required and Recommended, so
                                                 // in 替换马尾 it starts On and becomes Required. The two
                                                 // later plugins then see IsRequiredEnable as true,
                                                 // so they start enabled and Off, and the closing
                                                 // disable pass is skipped.
                                                 Name="到肩112",
                                                 Description="长度到肩333",
                                                 Files=new List<IFileItem>(){
                                                    new ModFileItem(){
                                                        Source="1.text",
                                                        Destination="/nativePC/hair/1/2.text"
                                                    },
                                                    new ModFolderItem(){
                                                        Source="hair/11",
                                                        Destination="/nativePC/hair/1"
                                                    }
                                                 },
                                                  TypeDescriptor= new List<TypeDescriptor>(){
                                                     new TypeDescriptor(PluginType.Required),
                                                     new TypeDescriptor(PluginType.Recommended)
                                                 },
                                                 Image = new PreviewImage()
                                                 {
                                                     Path = "images/1111.jpg"
                                                 }
                                             },
                                             new ModPlugin(){
                                                 Name="到肩4444",
                                                 Description="长度到肩222333",
                                                 Files=new List<IFileItem>(){
                                                    new ModFileItem(){
                                                        // Its condition flag is B On, one of the two flags
                                                        // the first conditional pattern depends on.
                                                        Source="1.text",
                                                        Destination="/nativePC/hair/1/2.text"
                                                    },
                                                    new ModFolderItem(){
                                                        Source="hair/11",
                                                        Destination="/nativePC/hair/1"
                                                    }
                                                 },
                                                 Image = new PreviewImage()
                                                 {
                                                     Path = "images/1111.jpg"
                                                 },
                                                 ConditionFlags=new List<ConditionalFlag>(){
                                                     new ConditionalFlag("B",FlagState.On)
                                                 }
                                             },
                                             new ModPlugin(){
                                                 Name="到腰22(脸部前置)",
                                                 Description="长度到肩444",
                                                 Files=new List<IFileItem>(){
                                                    new ModFileItem(){
                                                        // Its condition flag A On is the flag named in the
                                                        // 脸部 step's Visible list and in the first pattern.
                                                        Source="1.text",
                                                        Destination="/nativePC/hair/1/2.text"
                                                    },
                                                    new ModFolderItem(){
                                                        Source="hair/222",
                                                        Destination="/nativePC/hair/2"
                                                    }
                                                 },
                                                 Image = new PreviewImage()
                                                 {
                                                     Path = "images/2222.jpg"
                                                 },
                                                 ConditionFlags=new List<ConditionalFlag>(){
                                                     new ConditionalFlag("A",FlagState.On)
                                                 }
                                             },
                                         }
                                     }
                                 },

                             }
                         },
                         new InstallStep(){
                             Name="脸部",
                             Visible=new List<FlagDependency>(){
                                 new FlagDependency("A",FlagState.On)
                             },
                             OptionalFileGroups=new List<PluginGroup>(){
                                 new PluginGroup(){
                                     // Neither plugin is Recommended, so both start Off, and the
                                     // exactly-one rule then switches the first one, 2k, On.
                                     Name="美白",
                                     Type=SelectType.SelectExactlyOne,
                                     Plugins=new ModPlugins(){
                                         Items=new List<ModPlugin>(){
                                             new ModPlugin(){
                                                 Name="2k",
                                                 Description="长度到肩",
                                                 Files=new List<IFileItem>(){
                                                    new ModFileItem(){
                                                        Source="1.text",
                                                        Destination="/nativePC/hair/1/2.text"
                                                    },
                                                    new ModFolderItem(){
                                                        Source="hair/11",
                                                        Destination="/nativePC/hair/1"
                                                    }
                                                 },
                                                 Image = new PreviewImage()
                                                 {
                                                     Path = "images/1111.jpg"
                                                 },
                                             },
                                             new ModPlugin(){
                                                 Name="4k",
                                                 Description="长度到肩",
                                                 Files=new List<IFileItem>(){
                                                    new ModFileItem(){
                                                        // 2k and 4k share the file item and differ only in
                                                        // the folder source and destination.
                                                        Source="1.text",
                                                        Destination="/nativePC/hair/1/2.text"
                                                    },
                                                    new ModFolderItem(){
                                                        Source="hair/222",
                                                        Destination="/nativePC/hair/2"
                                                    }
                                                 },
                                                 Image = new PreviewImage()
                                                 {
                                                     Path = "images/2222.jpg"
                                                 },
                                             
                                             }
                                         }
                                     }
                                 }
                             }
                         }}
                    }
                };

        }
    }
}
