# Builds the Japanese Tool and its stand-ins into build/ with Mono (see README.md).
B = build
MCS = mcs -nologo -sdk:4.5
APP_REFS = -r:System.Windows.Forms.dll -r:System.Drawing.dll -r:System.Xml.dll -r:$(B)/System.Data.OleDb.dll
RUN_ENV = MONO_IOMAP=all MONO_BROWSER_ENGINE=webkit
# Japanese text on the X clipboard needs a UTF-8 locale.
LANG ?= C.UTF-8
export LANG
LATEST_VERSION ?= 01030000
UPDATE_PORT ?= 8931
UPLOADS ?= $(CURDIR)/$(B)/uploads.txt

all: $(B)/JapaneseTool.exe $(B)/JapaneseTool.exe.config $(B)/AboutJapaneseTool.html \
	$(B)/JapaneseDictionary.mdb $(B)/ChineseDictionary.mdb $(B)/mono-webkit.dll $(B)/libuser32.so $(B)/UpdateServer.exe

$(B):
	mkdir -p $(B)

$(B)/JapaneseTool.NetPreferencesForm.resources: src/NetPreferencesForm.resx | $(B)
	resgen src/NetPreferencesForm.resx $@

$(B)/System.Data.OleDb.dll: stubs/Jet/OleDb.cs | $(B)
	$(MCS) -target:library -out:$@ -r:System.Data.dll -r:Mono.Data.Sqlite.dll stubs/Jet/OleDb.cs

$(B)/JapaneseTool.exe: src/*.cs $(B)/JapaneseTool.NetPreferencesForm.resources $(B)/System.Data.OleDb.dll
	$(MCS) -target:winexe -out:$@ $(APP_REFS) -resource:$(B)/JapaneseTool.NetPreferencesForm.resources src/*.cs

$(B)/JapaneseTool.exe.config: src/JapaneseTool.exe.config | $(B)
	cp $< $@

$(B)/AboutJapaneseTool.html: src/AboutJapaneseTool.html | $(B)
	cp $< $@

$(B)/%.mdb: data/%.sql | $(B)
	rm -f $@ && sqlite3 $@ < $<

$(B)/mono-webkit.dll: stubs/WebBrowser/*.cs | $(B)
	$(MCS) -target:library -out:$@ -r:Mono.WebBrowser.dll -r:System.Windows.Forms.dll -r:System.Drawing.dll -r:System.Xml.dll stubs/WebBrowser/*.cs

$(B)/libuser32.so: stubs/user32/user32.c | $(B)
	gcc -shared -fPIC -O2 -o $@ $< -lX11 -lXfixes -lpthread

$(B)/UpdateServer.exe: stubs/UpdateServer/*.cs | $(B)
	$(MCS) -target:exe -out:$@ stubs/UpdateServer/*.cs

$(B)/JapaneseToolTests.dll: tests/*.cs all
	$(MCS) -target:library -out:$@ -pkg:nunit $(APP_REFS) -r:$(B)/JapaneseTool.exe -r:$(B)/mono-webkit.dll -r:System.Core.dll tests/*.cs

test: $(B)/JapaneseToolTests.dll
	cd $(B) && HOME=$$(mktemp -d) XDG_CONFIG_HOME= $(RUN_ENV) nunit-console -noshadow -nologo JapaneseToolTests.dll

# Starts the update and sync server stand-in, then the program with build/ as its working folder.
run: all
	cd $(B) && { mono UpdateServer.exe $(UPDATE_PORT) $(LATEST_VERSION) $(UPLOADS) & server=$$!; \
	  http_proxy=http://127.0.0.1:$(UPDATE_PORT)/ $(RUN_ENV) mono JapaneseTool.exe; status=$$?; kill $$server; exit $$status; }

clean:
	rm -rf $(B)

.PHONY: all test run clean
