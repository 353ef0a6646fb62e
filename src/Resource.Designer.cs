#pragma warning disable 1591

namespace Ixnovel {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
		}
		
		public class Attribute {
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public class Drawable {
			
			// aapt resource value: 0x7f020000
			public const int Icon = 2130837504;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public class Id {
			
			// aapt resource value: 0x7f050001
			public const int buttonBLESearch = 2131034113;
			
			// aapt resource value: 0x7f050002
			public const int buttonCaptureStart = 2131034114;
			
			// aapt resource value: 0x7f050003
			public const int buttonCaptureStop = 2131034115;
			
			// aapt resource value: 0x7f050005
			public const int grpView1ch = 2131034117;
			
			// aapt resource value: 0x7f050007
			public const int grpView2ch = 2131034119;
			
			// aapt resource value: 0x7f050000
			public const int linearLayout1 = 2131034112;
			
			// aapt resource value: 0x7f050006
			public const int textView1 = 2131034118;
			
			// aapt resource value: 0x7f050004
			public const int textView2 = 2131034116;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public class Layout {
			
			// aapt resource value: 0x7f030000
			public const int Main = 2130903040;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public class String {
			
			// aapt resource value: 0x7f040003
			public const int ApplicationName = 2130968579;
			
			// aapt resource value: 0x7f040004
			public const int ErrorBLENotFound = 2130968580;
			
			// aapt resource value: 0x7f040005
			public const int ErrorIMBLENotFound = 2130968581;
			
			// aapt resource value: 0x7f040000
			public const int TextBLESearch = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int TextCaptureStart = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int TextCaptureStop = 2130968578;
			
			// aapt resource value: 0x7f040006
			public const int TextIMBLEConnection = 2130968582;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}

#pragma warning restore 1591
