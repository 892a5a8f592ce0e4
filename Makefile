STUBS = stubs/bin
STUB = $(STUBS)/libwin32.so
NUGET_PACKAGES ?= $(HOME)/.nuget/packages
XUNIT = $(NUGET_PACKAGES)/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
TESTS = tests/PririZo.Tests/bin/Debug/net48/PririZo.Tests.dll

.PHONY: all test clean

all: $(STUB)
	dotnet build tests/PririZo.Tests/PririZo.Tests.csproj

# The Win32 stand-in, reached under the DLL names that the program imports.
$(STUB): stubs/win32.c
	mkdir -p $(STUBS)
	gcc -shared -fPIC -O2 -Wall -o $@ $< -lX11 -lpthread -ldl
	for name in user32 Magnification Wintrust; do ln -sf libwin32.so $(STUBS)/lib$$name.so; done

# Runs the tests under Mono on a virtual X display, with the stand-in and a fresh HOME (Mono's registry).
test: all
	@home=$$(mktemp -d); \
	HOME=$$home LD_LIBRARY_PATH=$(CURDIR)/$(STUBS) xvfb-run -a env LD_PRELOAD=$(CURDIR)/$(STUB) \
		mono $(XUNIT) $(TESTS) -noappdomain -xml $$home/results.xml; \
	status=$$?; \
	passed=$$(grep -o 'passed="[0-9]*"' $$home/results.xml | head -1 | tr -dc 0-9); \
	failed=$$(grep -o 'failed="[0-9]*"' $$home/results.xml | head -1 | tr -dc 0-9); \
	echo "$${passed:-0} passed, $${failed:-0} failed"; \
	rm -rf $$home; \
	exit $$status

clean:
	rm -rf $(STUBS) src/PririZo/bin src/PririZo/obj tests/PririZo.Tests/bin tests/PririZo.Tests/obj
